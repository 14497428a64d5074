// Stand-in for the Revit API (Revit is a CAD host program, not rebuilt here), written for this
// project's callers: application objects, commands, ribbon, selection, external events, task
// dialogs, command attributes and the API's exceptions.
// Host side (stand-in only): new UIApplication(doc), new ExternalCommandData(uiApp),
// new UIControlledApplication(), ExternalEvent.ExecutePending(uiApp), TaskDialog.Shown,
// Selection.SelectionChanged.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public DocumentSet Documents { get; } = new DocumentSet();
        public Creation.Application Create { get; } = new Creation.Application();
        public string VersionNumber => "2020";
        public string SharedParametersFilename { get; set; } = "";

        /// <summary>Reads the file SharedParametersFilename names; null when the name is empty or the file is missing.</summary>
        public DefinitionFile OpenSharedParameterFile() =>
            File.Exists(SharedParametersFilename) ? DefinitionFile.Read(SharedParametersFilename) : null;
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException { public ApplicationException(string message) : base(message) { } }
    public class InvalidOperationException : ApplicationException { public InvalidOperationException(string message) : base(message) { } }
    public class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string message) : base(message) { } }
    public class ArgumentException : ApplicationException { public ArgumentException(string message) : base(message) { } }
}

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>The document's selection, thread-safe. SetElementIds raises SelectionChanged (stand-in only).</summary>
    public class Selection
    {
        readonly Document doc;
        readonly object gate = new object();
        List<ElementId> ids = new List<ElementId>();
        internal Selection(Document document) { doc = document; }

        public ICollection<ElementId> GetElementIds() { lock (gate) return ids.ToList(); }

        /// <summary>Throws ArgumentException, as Revit does, for an id that is no element of the document.</summary>
        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            if (elementIds == null || elementIds.Any(id => doc.GetElement(id) == null))
                throw new Exceptions.ArgumentException("One or more ids are not elements of the document.");
            lock (gate) ids = elementIds.Distinct().ToList();
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler SelectionChanged;
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }
    public enum TaskDialogResult { None, Ok, Cancel, Retry, Yes, No, Close }
    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    public interface IExternalCommand { Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements); }
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new global::Autodesk.Revit.UI.Selection.Selection(document); }
        public Document Document { get; }
        public global::Autodesk.Revit.UI.Selection.Selection Selection { get; }
    }

    public class UIApplication
    {
        public UIApplication(Document document) { ActiveUIDocument = new UIDocument(document); Application = document.Application; }
        public UIDocument ActiveUIDocument { get; }
        public ApplicationServices.Application Application { get; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public static class TaskDialog
    {
        /// <summary>Stand-in hook, called with (title, mainInstruction) for every dialog shown.</summary>
        public static Action<string, string> Shown;

        /// <summary>
        /// Writes to the console and to the Shown hook instead of opening a window, and always
        /// returns Close, unlike Revit, which shows a modal dialog and waits for the user.
        /// </summary>
        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine("TaskDialog [" + title + "]: " + mainInstruction);
            Shown?.Invoke(title, mainInstruction);
            return TaskDialogResult.Close;
        }
    }

    /// <summary>Asks, from any thread, for a handler to run in API context; the host runs it through ExecutePending.</summary>
    public class ExternalEvent : IDisposable
    {
        static readonly List<ExternalEvent> live = new List<ExternalEvent>();
        readonly IExternalEventHandler handler;
        bool pending;
        ExternalEvent(IExternalEventHandler h) { handler = h; }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            var e = new ExternalEvent(handler ?? throw new Exceptions.ArgumentException("handler is null"));
            lock (live) live.Add(e);
            return e;
        }

        public ExternalEventRequest Raise()
        {
            lock (live)
            {
                if (!live.Contains(this)) return ExternalEventRequest.Denied;
                if (pending) return ExternalEventRequest.Pending;
                pending = true;
                return ExternalEventRequest.Accepted;
            }
        }

        public bool IsPending { get { lock (live) return pending; } }
        public void Dispose() { lock (live) { pending = false; live.Remove(this); } }

        /// <summary>Stand-in for the host: runs the handler of every raised event once, clearing its pending flag
        /// first, and returns how many ran. A handler's exception goes to stderr, as Revit reports and goes on.</summary>
        public static int ExecutePending(UIApplication app)
        {
            List<ExternalEvent> run;
            lock (live)
            {
                run = live.Where(e => e.pending).ToList();
                run.ForEach(e => e.pending = false);
            }
            foreach (var e in run)
            {
                try { e.handler.Execute(app); }
                catch (Exception ex) { Console.Error.WriteLine("External event " + e.handler.GetName() + " failed: " + ex); }
            }
            return run.Count;
        }
    }

    public abstract class RibbonItemData
    {
        internal RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class RibbonItem
    {
        internal RibbonItem(RibbonItemData data) { Name = data.Name; ItemText = data.Text; ToolTip = data.ToolTip; }
        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public bool Enabled { get; set; } = true;
    }

    public class PushButton : RibbonItem
    {
        internal PushButton(PushButtonData data) : base(data) { AssemblyName = data.AssemblyName; ClassName = data.ClassName; }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
    }

    public class RibbonPanel
    {
        readonly List<RibbonItem> items = new List<RibbonItem>();
        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }

        /// <summary>Push buttons only; names must be unique in the panel, as in Revit.</summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (!(itemData is PushButtonData data) || items.Any(i => i.Name == data.Name))
                throw new Exceptions.ArgumentException("Not a push button, or its name is used in the panel already.");
            var button = new PushButton(data);
            items.Add(button);
            return button;
        }
        public IList<RibbonItem> GetItems() => items.ToList();
    }

    /// <summary>What an IExternalApplication gets at startup; its panels go to the Add-Ins tab.</summary>
    public class UIControlledApplication
    {
        readonly List<RibbonPanel> panels = new List<RibbonPanel>();

        public RibbonPanel CreateRibbonPanel(string panelName)
        {
            if (panels.Any(p => p.Name == panelName)) throw new Exceptions.ArgumentException("Panel " + panelName + " exists already.");
            var panel = new RibbonPanel(panelName);
            panels.Add(panel);
            return panel;
        }
        public List<RibbonPanel> GetRibbonPanels() => panels.ToList();
    }
}
