namespace SelectIdInExcel.Forms.Utils
{
    /// <summary>
    /// The add-in's WPF windows; WPFWindow&lt;T&gt; gives them a view model as DataContext.
    /// </summary>
    public abstract class WPFWindow : System.Windows.Window
    {
    }

    /// <summary>
    /// A view model of a WPFWindow&lt;T&gt;.
    /// </summary>
    public interface IViewModel
    {
    }
}
