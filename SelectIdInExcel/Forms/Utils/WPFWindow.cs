/*
 * Binds a window's DataContext to a view model of type T, either passed in or newly created.
 */
using System;

namespace SelectIdInExcel.Forms.Utils
{
    public abstract class WPFWindow<T> : WPFWindow
        where T : IViewModel
    {
        protected T _viewModel;
        public WPFWindow(IViewModel viewModel)
        {
            // The cast throws InvalidCastException if the argument is not a T.
            _viewModel = (T)viewModel;
            this.DataContext = _viewModel;
        }

        public WPFWindow()
            : base()
        {
            // Needs T to have a public parameterless constructor, otherwise this throws at
            // runtime.
            _viewModel = Activator.CreateInstance<T>();
            this.DataContext = _viewModel;
        }
    }
}
