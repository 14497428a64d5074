// The example host standing in for Revit (a CAD host program, not rebuilt here); it does Revit's
// part and no more. Its window: a button per push button the add-ins registered, and the
// project's elements, whose selection is the document's selection. A pressed button's command is
// loaded and run as Revit does; raised external events run when the host is idle.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    class HostForm : Form
    {
        readonly UIApplication uiapp;
        readonly ListView list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        readonly Label status = new Label { Dock = DockStyle.Bottom, Height = 22, Text = "Ready" };
        readonly Timer timer = new Timer { Interval = 200 };
        bool syncing; // set while the list and the document's selection are matched, against loops

        public HostForm(UIApplication uiapp, UIControlledApplication controlled)
        {
            this.uiapp = uiapp;
            var doc = uiapp.ActiveUIDocument.Document;
            Text = "Revit host - " + doc.Title;
            ClientSize = new Size(820, 440);

            var ribbon = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            var tips = new ToolTip();
            foreach (var button in controlled.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>())
            {
                var b = new Button { Text = button.ItemText, AutoSize = true, Enabled = button.Enabled };
                tips.SetToolTip(b, button.ToolTip);
                b.Click += (s, e) => Run(button);
                ribbon.Controls.Add(b);
            }

            list.Columns.Add("Id", 70);
            list.Columns.Add("Category", 220);
            list.Columns.Add("Name", 400);
            foreach (var e in new FilteredElementCollector(doc).WhereElementIsNotElementType())
                list.Items.Add(new ListViewItem(new[] { e.Id.ToString(), e.Category?.Name ?? "", e.Name }) { Tag = e.Id });
            list.SelectedIndexChanged += (s, e) => Sync(() =>
                uiapp.ActiveUIDocument.Selection.SetElementIds(list.SelectedItems.Cast<ListViewItem>().Select(i => (ElementId)i.Tag).ToList()));
            uiapp.ActiveUIDocument.Selection.SelectionChanged += OnSelectionChanged;
            Controls.AddRange(new Control[] { list, ribbon, status });

            Application.Idle += OnIdle;
            timer.Tick += OnIdle;
            timer.Start();
            FormClosed += (s, e) =>
            {
                timer.Stop();
                Application.Idle -= OnIdle;
                uiapp.ActiveUIDocument.Selection.SelectionChanged -= OnSelectionChanged;
            };
        }

        void OnIdle(object sender, EventArgs e) => ExternalEvent.ExecutePending(uiapp);

        void Sync(Action action)
        {
            if (syncing || IsDisposed) return;
            syncing = true;
            try { action(); }
            finally { syncing = false; }
        }

        // The selection may change on another thread (the add-in's Excel link).
        void OnSelectionChanged(object sender, EventArgs e) => BeginInvoke(new Action(() => Sync(() =>
        {
            var ids = uiapp.ActiveUIDocument.Selection.GetElementIds();
            foreach (ListViewItem item in list.Items) item.Selected = ids.Contains((ElementId)item.Tag);
        })));

        void Run(PushButton button)
        {
            string message = "";
            try
            {
                var type = Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, true);
                var command = (IExternalCommand)Activator.CreateInstance(type, true);
                var result = command.Execute(new ExternalCommandData(uiapp), ref message, new ElementSet());
                status.Text = button.ItemText + ": " + result + (string.IsNullOrEmpty(message) ? "" : " - " + message);
                Console.WriteLine(status.Text);
            }
            catch (Exception ex)
            {
                status.Text = button.ItemText + " failed: " + ex.Message;
                Console.Error.WriteLine(button.ItemText + " failed: " + ex);
            }
        }
    }
}
