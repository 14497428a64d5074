/*
 * Test helpers: answers the next modal dialog of a form type from inside its message loop, and
 * gives each test a clean part of the temporary HOME the test command sets.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QtoTests
{
    static class Dialogs
    {
        public static string Home => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        /// <summary>
        /// Runs answer on the first shown form of type T (with the title, if one is given), once the
        /// dialog's message loop runs.
        /// </summary>
        public static void Answer<T>(Action<T> answer, string title = null) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && (title == null || f.Text == title));
                if (form == null) return;
                timer.Stop();
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        public static void Click(Form form, string buttonText)
        {
            form.Controls.OfType<Button>().First(b => b.Text == buttonText).PerformClick();
        }

        /// <summary>
        /// Deletes a folder under HOME, after checking that HOME is a temporary folder.
        /// </summary>
        public static string Fresh(string relative)
        {
            Assert.StartsWith(Path.GetTempPath().TrimEnd('/'), Home);
            var path = Path.Combine(Home, relative);
            if (Directory.Exists(path)) Directory.Delete(path, true);
            return path;
        }
    }
}
