/*
 * Builds the form in code and fills a three-column list for one element id. The id is entered and
 * shown with Show, or passed to the second constructor. ShowElement lists the instance's
 * parameters, then its type's, and each row's Tag keeps whether it is built in. Pick copies the
 * selected row into the public fields and closes, and callers read those fields afterwards.
 */
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Form = System.Windows.Forms.Form;

namespace SelectIdInExcel.Settings.ExportSelection
{
    /// <summary>
    /// The "Add parameter" picker: shows an element's instance parameters and its type's
    /// parameters. A picked built-in parameter is named by its BuiltInParameter enum name, any other
    /// by its own name; parameterName stays null when nothing is picked.
    /// </summary>
    public class AddParameter : Form
    {
        /// <summary>
        /// Set only when the id resolves to an element. An unknown id empties the list but keeps
        /// the previous value here.
        /// </summary>
        public int? elemId;
        public string parameterName;
        public bool BuiltInPara;
        public bool Instance;

        private readonly UIApplication app;
        private readonly TextBox idBox = new TextBox { Location = new Point(90, 12), Size = new Size(100, 22) };
        private readonly ListView parameterList = new ListView
        {
            Location = new Point(12, 44), Size = new Size(496, 340), View = View.Details, FullRowSelect = true, MultiSelect = false
        };

        public AddParameter(UIApplication app)
        {
            this.app = app;
            Text = "Add parameter";
            ClientSize = new Size(520, 430);
            StartPosition = FormStartPosition.CenterScreen;

            var show = new Button { Text = "Show", Location = new Point(196, 11) };
            var add = new Button { Text = "Add", Location = new Point(433, 394) };
            parameterList.Columns.Add("Parameter", 240);
            parameterList.Columns.Add("Origin", 140);
            parameterList.Columns.Add("Scope", 90);
            Controls.AddRange(new Control[] { new Label { Text = "Element Id:", Location = new Point(12, 15), Size = new Size(76, 20) }, idBox, show, parameterList, add });

            // Text that is not an int is ignored, and the list keeps its current rows.
            show.Click += (s, e) => { if (int.TryParse(idBox.Text, out int id)) ShowElement(id); };
            add.Click += (s, e) => Pick();
            parameterList.DoubleClick += (s, e) => Pick();
        }

        /// <summary>
        /// Opens with the element already listed. It runs after the other constructor has built the
        /// controls.
        /// </summary>
        public AddParameter(UIApplication app, int elementId) : this(app)
        {
            ShowElement(elementId);
        }

        private void ShowElement(int elementId)
        {
            idBox.Text = elementId.ToString();
            parameterList.Items.Clear();
            // Looks the id up only in the active document.
            var doc = app.ActiveUIDocument.Document;
            Element element = doc.GetElement(new ElementId(elementId));
            if (element == null) return;
            elemId = elementId;

            AddRows(element, true);
            // An element without a type gives an invalid type id. GetElement then returns null,
            // and only the instance rows are shown.
            var type = doc.GetElement(element.GetTypeId());
            if (type != null) AddRows(type, false);
        }

        private void AddRows(Element element, bool instance)
        {
            foreach (Autodesk.Revit.DB.Parameter parameter in element.Parameters)
            {
                // A definition that is not an InternalDefinition, or an internal one with no
                // built-in id, ends as INVALID and counts as not built in.
                var bip = (parameter.Definition as InternalDefinition)?.BuiltInParameter ?? BuiltInParameter.INVALID;
                var builtIn = bip != BuiltInParameter.INVALID;
                var row = new ListViewItem(new[]
                {
                    builtIn ? bip.ToString() : parameter.Definition.Name,
                    builtIn ? "Built In Parameter" : "Project Parameter",
                    instance ? "Instance" : "Type"
                });
                // The Tag carries the built-in flag to Pick, since the Origin text is not parsed
                // back.
                row.Tag = builtIn;
                parameterList.Items.Add(row);
            }
        }

        private void Pick()
        {
            // MultiSelect is off, so this only rejects an empty selection.
            if (parameterList.SelectedItems.Count != 1) return;
            var row = parameterList.SelectedItems[0];
            parameterName = row.SubItems[0].Text;
            BuiltInPara = (bool)row.Tag;
            // Scope is read back from the third column's text, so it must match the literal
            // written in AddRows.
            Instance = row.SubItems[2].Text == "Instance";
            Close();
        }
    }
}
