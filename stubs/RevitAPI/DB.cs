// Stand-in for the Revit API (Revit is a CAD host program, not rebuilt here), written for this
// project's callers: the document, its elements, categories, collectors and transactions.
//
// Model building (stand-in only; Revit builds its models itself):
//   var doc = new Document("Sample")     own Application; phases "Existing", "New Construction"; ProjectInformation
//   new Document("Link", doc.Application)          a second document in the same Application
//   T doc.Add<T>(T element)              gives the next id; first adds the element's type and level if they are in
//                                        no document yet; bound shared parameters are attached
//   new Level(name, elevation)   new Phase(name)   new WallType(name, width, kind = Basic)
//   new FamilySymbol(familyName, typeName, BuiltInCategory)
//   new Wall(wallType, level, start, end, height)  Length, Unconnected Height, Area = length * height (no openings)
//   new FamilyInstance(symbol, host = null, level = host's level)   category from the symbol
//   familyInstance.SetRooms(phase, fromRoom, toRoom)
//   new Opening(host)
//   new Room(name, number, level = null, unboundedHeight = 0)   new Space(name, number, level = null)
//   room.AddBoundaryLoop(params BoundarySegment[])   new BoundarySegment(ElementId, Curve); first loop outer
//   element.AddParameter(string name | BuiltInParameter, StorageType, object value,
//                        ParameterType type = from storage, bool readOnly = false)   updates one that exists
//   element.Geometry = new GeometryElement(Solid.CreateBox(min, max), ...)
//   settable: element.Name, Level, TypeElement, CategoryKind; wall.IsStackedWallMember; document.PathName
//   new UIApplication(doc), new ExternalCommandData(uiApp), new UIControlledApplication()   (see UI.cs)
// Parameter.Set needs an open Transaction once the element is in a document, as in Revit.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public class ElementId : IEquatable<ElementId>
    {
        public ElementId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
        public static ElementId InvalidElementId => new ElementId(-1);
        public bool Equals(ElementId other) => (object)other != null && other.IntegerValue == IntegerValue;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => IntegerValue;
        public static bool operator ==(ElementId a, ElementId b) => (object)a == null ? (object)b == null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public override string ToString() => IntegerValue.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public enum BuiltInCategory
    {
        /// <summary>
        /// These values run in sequence from -2000100 and are not Revit's own category ids, so code
        /// that stores or compares the raw integer of a category sees other numbers here than in
        /// Revit.
        /// </summary>
        INVALID = -1, OST_Walls = -2000100, OST_Doors, OST_Windows, OST_Rooms, OST_MEPSpaces, OST_Levels, OST_Phases,
        OST_ProjectInformation, OST_GenericModel, OST_Furniture, OST_Floors, OST_Roofs, OST_SWallRectOpening
    }

    public class Category
    {
        internal static readonly string[] Names =
        {
            "Walls", "Doors", "Windows", "Rooms", "Spaces", "Levels", "Phases", "Project Information", "Generic Models",
            "Furniture", "Floors", "Roofs", "Rectangular Straight Wall Opening"
        };
        internal Category(int i) { Id = new ElementId((int)BuiltInCategory.OST_Walls + i); Name = Names[i]; }
        public string Name { get; }
        public ElementId Id { get; }
    }

    public class Categories : ItemArray<Category>
    {
        internal Categories() { Items.AddRange(Category.Names.Select((n, i) => new Category(i))); }
        public Category get_Item(BuiltInCategory category) => Items.FirstOrDefault(c => c.Id.IntegerValue == (int)category);
        public Category get_Item(string name) => Items.FirstOrDefault(c => c.Name == name);
    }

    public class Settings
    {
        internal Settings() { }
        public Categories Categories { get; } = new Categories();
    }

    public class Element
    {
        internal readonly List<Parameter> Params = new List<Parameter>();
        string name;

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;
        public Document Document { get; internal set; }
        /// <summary>Own name if set, else the name of the element's type.</summary>
        public virtual string Name { get => name ?? TypeElement?.Name ?? ""; set => name = value; }
        public BuiltInCategory CategoryKind { get; set; } = BuiltInCategory.INVALID;
        public Category Category => Document?.Settings.Categories.get_Item(CategoryKind);
        public Level Level { get; set; }
        public ElementId LevelId => Level?.Id ?? ElementId.InvalidElementId;
        public ElementType TypeElement { get; set; }
        public ElementId GetTypeId() => TypeElement?.Id ?? ElementId.InvalidElementId;
        public GeometryElement Geometry { get; set; }
        /// <summary>Null when the element has no geometry.</summary>
        public GeometryElement get_Geometry(Options options) => Geometry;

        public ParameterSet Parameters { get { var s = new ParameterSet(); s.Items.AddRange(Params); return s; } }
        public Parameter LookupParameter(string name) => Params.FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(BuiltInParameter parameterId) => parameterId == BuiltInParameter.INVALID ? null
            : Params.FirstOrDefault(p => Bip(p) == parameterId);
        internal static BuiltInParameter Bip(Parameter p) => ((InternalDefinition)p.Definition).BuiltInParameter;

        public Parameter AddParameter(string name, StorageType storage, object value, ParameterType type = ParameterType.Invalid, bool readOnly = false) =>
            Put(name, BuiltInParameter.INVALID, storage, value, type, readOnly);
        public Parameter AddParameter(BuiltInParameter parameter, StorageType storage, object value, ParameterType type = ParameterType.Invalid, bool readOnly = false) =>
            Put(Units.Label(parameter), parameter, storage, value, type, readOnly);

        Parameter Put(string pname, BuiltInParameter bip, StorageType storage, object value, ParameterType type, bool readOnly)
        {
            var p = Params.FirstOrDefault(x => Bip(x) == bip && (bip != BuiltInParameter.INVALID || x.Definition.Name == pname));
            if (p != null) { p.Reset(value, readOnly); return p; }
            p = new Parameter(this, new InternalDefinition(pname, type == ParameterType.Invalid ? Units.DefaultType(storage) : type, bip), storage, value, readOnly);
            Params.Add(p);
            return p;
        }

        internal void Computed(BuiltInParameter bip, StorageType storage, Func<object> get, ParameterType type = ParameterType.Invalid, Func<string> text = null)
        {
            var p = AddParameter(bip, storage, null, type, true);
            p.Getter = get;
            p.Text = text;
        }

        internal void AddStrings(params BuiltInParameter[] bips) { foreach (var b in bips) AddParameter(b, StorageType.String, null); }

        /// <summary>Type, Family, Family and Type, Comments and Mark, as model instances have them.</summary>
        internal void AddInstanceParameters()
        {
            Computed(BuiltInParameter.ELEM_TYPE_PARAM, StorageType.ElementId, GetTypeId, text: () => TypeElement?.Name);
            Computed(BuiltInParameter.ELEM_FAMILY_PARAM, StorageType.ElementId, GetTypeId, text: () => TypeElement?.FamilyName);
            Computed(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM, StorageType.ElementId, GetTypeId,
                text: () => TypeElement == null ? null : TypeElement.FamilyName + ": " + TypeElement.Name);
            AddStrings(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS, BuiltInParameter.ALL_MODEL_MARK);
        }
    }

    public class ElementType : Element
    {
        public ElementType(string familyName, string name)
        {
            FamilyName = familyName;
            Name = name;
            Computed(BuiltInParameter.SYMBOL_NAME_PARAM, StorageType.String, () => Name);
            Computed(BuiltInParameter.ALL_MODEL_TYPE_NAME, StorageType.String, () => Name);
            Computed(BuiltInParameter.ALL_MODEL_FAMILY_NAME, StorageType.String, () => FamilyName);
        }
        public string FamilyName { get; set; }
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(string familyName, string name, BuiltInCategory category) : base(familyName, name) { CategoryKind = category; }
    }

    public enum WallKind { Unknown = -1, Basic, Curtain, Stacked }

    /// <summary>Family name "Basic Wall", "Curtain Wall" or "Stacked Wall"; Width read-only; Function Exterior.</summary>
    public class WallType : ElementType
    {
        public WallType(string name, double width, WallKind kind = WallKind.Basic) : base(kind + " Wall", name)
        {
            Kind = kind;
            CategoryKind = BuiltInCategory.OST_Walls;
            AddParameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM, StorageType.Double, width, ParameterType.Length, true);
            AddParameter(BuiltInParameter.FUNCTION_PARAM, StorageType.Integer, 1).Labels =
                new[] { "Interior", "Exterior", "Foundation", "Retaining", "Soffit", "Core-shaft" };
        }
        public WallKind Kind { get; }
        public double Width => get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM).AsDouble();
    }

    public class Wall : Element
    {
        public Wall(WallType type, Level level, XYZ start, XYZ end, double height)
        {
            TypeElement = type;
            Level = level;
            CategoryKind = BuiltInCategory.OST_Walls;
            var line = Line.CreateBound(start, end);
            AddInstanceParameters();
            Computed(BuiltInParameter.CURVE_ELEM_LENGTH, StorageType.Double, () => line.Length, ParameterType.Length);
            AddParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, StorageType.Double, height, ParameterType.Length);
            Computed(BuiltInParameter.HOST_AREA_COMPUTED, StorageType.Double,
                () => line.Length * get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble(), ParameterType.Area);
        }
        public WallType WallType => TypeElement as WallType;
        public bool IsStackedWallMember { get; set; }
    }

    public class FamilyInstance : Element
    {
        readonly Dictionary<Phase, Room[]> rooms = new Dictionary<Phase, Room[]>();
        public FamilyInstance(FamilySymbol symbol, Element host = null, Level level = null)
        {
            TypeElement = symbol;
            Host = host;
            Level = level ?? host?.Level;
            CategoryKind = symbol.CategoryKind;
            AddInstanceParameters();
        }
        public FamilySymbol Symbol => TypeElement as FamilySymbol;
        public Element Host { get; set; }
        public Room get_FromRoom(Phase phase) => phase != null && rooms.TryGetValue(phase, out var r) ? r[0] : null;
        public Room get_ToRoom(Phase phase) => phase != null && rooms.TryGetValue(phase, out var r) ? r[1] : null;
        public void SetRooms(Phase phase, Room fromRoom, Room toRoom) => rooms[phase] = new[] { fromRoom, toRoom };
    }

    public class Opening : Element
    {
        public Opening(Element host) { Host = host; Level = host?.Level; CategoryKind = BuiltInCategory.OST_SWallRectOpening; Name = "Opening Cut"; }
        public Element Host { get; set; }
    }

    public class Level : Element
    {
        public Level(string name, double elevation) { Name = name; Elevation = elevation; CategoryKind = BuiltInCategory.OST_Levels; }
        public double Elevation { get; set; }
    }

    public class Phase : Element
    {
        public Phase(string name) { Name = name; CategoryKind = BuiltInCategory.OST_Phases; }
    }

    public class PhaseArray : ItemArray<Phase> { }

    public class ProjectInfo : Element
    {
        internal ProjectInfo()
        {
            Name = "Project Information";
            CategoryKind = BuiltInCategory.OST_ProjectInformation;
            for (var p = BuiltInParameter.PROJECT_ORGANIZATION_NAME; p <= BuiltInParameter.PROJECT_NUMBER; p++) AddStrings(p);
        }
    }

    public class ElementSet : ItemArray<Element>
    {
        public bool Insert(Element element) { if (Contains(element)) return false; Items.Add(element); return true; }
    }

    public class DocumentSet : ItemArray<Document> { }

    public class Document
    {
        readonly SortedDictionary<int, Element> elements = new SortedDictionary<int, Element>();
        readonly Dictionary<string, ElementId> paramIds = new Dictionary<string, ElementId>();
        int nextId = 1000;
        internal Transaction Open;

        public Document(string title, Application application = null)
        {
            Title = title;
            Application = application ?? new Application();
            Application.Documents.Items.Add(this);
            ParameterBindings = new BindingMap(this);
            Add(new Phase("Existing"));
            Add(new Phase("New Construction"));
            ProjectInformation = Add(new ProjectInfo());
        }

        public string Title { get; }
        public string PathName { get; set; } = "";
        public Application Application { get; }
        public Settings Settings { get; } = new Settings();
        public BindingMap ParameterBindings { get; }
        public PhaseArray Phases { get; } = new PhaseArray();
        public ProjectInfo ProjectInformation { get; }
        public bool IsModifiable => Open != null;

        public Element GetElement(ElementId id) => (object)id != null && elements.TryGetValue(id.IntegerValue, out var e) ? e : null;

        public T Add<T>(T element) where T : Element
        {
            if (element.Document == this) return element;
            if (element.Document != null) throw new Exceptions.ArgumentException("The element is in another document.");
            if (element.TypeElement?.Document == null && element.TypeElement != null) Add(element.TypeElement);
            if (element.Level?.Document == null && element.Level != null) Add(element.Level);
            element.Id = new ElementId(nextId++);
            element.Document = this;
            elements.Add(element.Id.IntegerValue, element);
            if (element is Phase phase) Phases.Items.Add(phase);
            foreach (var entry in ParameterBindings.Entries) Attach(element, entry);
            return element;
        }

        internal IEnumerable<Element> Elements => elements.Values;

        internal ElementId ParameterId(string name)
        {
            if (!paramIds.TryGetValue(name, out var id)) paramIds[name] = id = new ElementId(nextId++);
            return id;
        }

        internal void RecordUndo(Action undo) => Open?.Undo.Add(undo);

        internal void CheckModifiable()
        {
            if (Open == null) throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        /// <summary>Gives the element the bound parameter if its category is bound and it has none of that name.</summary>
        internal void Attach(Element e, BindingMap.Entry entry)
        {
            var def = entry.Definition;
            if (e is ElementType || !entry.Binding.Categories.Contains(e.Category)
                || e.Params.Any(p => p.Definition.Name == def.Name && Element.Bip(p) == BuiltInParameter.INVALID)) return;
            var param = new Parameter(e, new InternalDefinition(def.Name, def.ParameterType, BuiltInParameter.INVALID),
                Units.StorageOf(def.ParameterType), null, false);
            if (def is ExternalDefinition ext) { param.IsShared = true; param.GUID = ext.GUID; }
            e.Params.Add(param);
            RecordUndo(() => e.Params.Remove(param));
        }
    }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    /// <summary>One open transaction per document; RollBack, or Dispose while started, undoes its changes.</summary>
    public class Transaction : IDisposable
    {
        readonly Document doc;
        readonly string name;
        TransactionStatus status;
        internal readonly List<Action> Undo = new List<Action>();

        public Transaction(Document document, string name)
        {
            doc = document ?? throw new Exceptions.ArgumentException("document is null");
            this.name = name;
        }

        public TransactionStatus Start()
        {
            if (status != TransactionStatus.Uninitialized || string.IsNullOrEmpty(name) || doc.Open != null)
                throw new Exceptions.InvalidOperationException("The transaction cannot start: it has started before, has no name, or another transaction is open.");
            doc.Open = this;
            return status = TransactionStatus.Started;
        }

        /// <summary>
        /// Here Commit only closes the transaction and reports Committed. Revit's Commit also
        /// regenerates the model and processes failures, which can end the transaction with another
        /// status.
        /// </summary>
        public TransactionStatus Commit() { End(); return status = TransactionStatus.Committed; }

        public TransactionStatus RollBack()
        {
            End();
            for (int i = Undo.Count - 1; i >= 0; i--) Undo[i]();
            return status = TransactionStatus.RolledBack;
        }

        void End()
        {
            if (status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            doc.Open = null;
        }

        public TransactionStatus GetStatus() => status;
        public string GetName() => name;
        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    /// <summary>Filters change and return the same collector, as in Revit; iterating without a filter throws.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        readonly Document doc;
        readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();
        public FilteredElementCollector(Document document) { doc = document ?? throw new Exceptions.ArgumentException("document is null"); }

        FilteredElementCollector Where(Func<Element, bool> filter) { filters.Add(filter); return this; }
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.CategoryKind == category);
        /// <summary>
        /// Any type is accepted and matched with IsInstanceOfType. Revit rejects some API classes,
        /// such as Room, with an ArgumentException and needs another filter for them.
        /// </summary>
        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        /// <summary>
        /// Keeps every element because this stub has no views, while Revit drops elements owned by
        /// a view.
        /// </summary>
        public FilteredElementCollector WhereElementIsViewIndependent() => Where(e => true);

        public IList<Element> ToElements() => this.ToList();
        public ICollection<ElementId> ToElementIds() => this.Select(e => e.Id).ToList();
        public Element FirstElement() => this.FirstOrDefault();

        public IEnumerator<Element> GetEnumerator()
        {
            if (filters.Count == 0) throw new Exceptions.InvalidOperationException("The collector does not have a filter applied.");
            return doc.Elements.Where(e => filters.All(f => f(e))).ToList().GetEnumerator();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SpatialElementBoundaryOptions { }

    public class BoundarySegment
    {
        readonly Curve curve;
        public BoundarySegment(ElementId elementId, Curve curve) { ElementId = elementId; this.curve = curve; }
        public ElementId ElementId { get; }
        public Curve GetCurve() => curve;
    }

    /// <summary>Room or space. Area and Perimeter come from the boundary loops (first outer, the rest holes);
    /// Name reads "name number", as in Revit.</summary>
    public class SpatialElement : Element
    {
        readonly List<BoundarySegment[]> loops = new List<BoundarySegment[]>();

        protected SpatialElement(BuiltInCategory category, string name, string number, Level level)
        {
            CategoryKind = category;
            Level = level;
            AddParameter(BuiltInParameter.ROOM_NAME, StorageType.String, name);
            AddParameter(BuiltInParameter.ROOM_NUMBER, StorageType.String, number);
            Computed(BuiltInParameter.ROOM_AREA, StorageType.Double, () => Area, ParameterType.Area);
            Computed(BuiltInParameter.ROOM_PERIMETER, StorageType.Double, () => Perimeter, ParameterType.Length);
            Computed(BuiltInParameter.ROOM_LEVEL_ID, StorageType.ElementId, () => LevelId);
            AddStrings(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
        }

        public override string Name
        {
            get => (get_Parameter(BuiltInParameter.ROOM_NAME).AsString() + " " + Number).Trim();
            set => get_Parameter(BuiltInParameter.ROOM_NAME)?.Set(value);
        }
        public string Number
        {
            get => get_Parameter(BuiltInParameter.ROOM_NUMBER).AsString();
            set => get_Parameter(BuiltInParameter.ROOM_NUMBER).Set(value);
        }

        /// <summary>
        /// Uses only each segment's two end points in X and Y (the shoelace formula), so an arc
        /// counts as its chord, while Revit measures the area inside the real curves. For example,
        /// the square loop (0,0)→(10,0)→(10,10)→(0,10) sums 0 + 100 + 100 + 0 = 200, which halves
        /// to an area of 100.
        /// </summary>
        static double LoopArea(BoundarySegment[] loop) => Math.Abs(loop.Sum(s =>
        {
            XYZ p = s.GetCurve().GetEndPoint(0), q = s.GetCurve().GetEndPoint(1);
            return p.X * q.Y - q.X * p.Y;
        }) / 2);

        public double Area => loops.Count == 0 ? 0 : LoopArea(loops[0]) - loops.Skip(1).Sum(LoopArea);
        public double Perimeter => loops.SelectMany(l => l).Sum(s => s.GetCurve().Length);
        /// <summary>
        /// The options are ignored and the loops come back as they were added, whereas Revit places
        /// the boundary by the options' boundary location, such as wall finish or wall center.
        /// </summary>
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            loops.Select(l => (IList<BoundarySegment>)l.ToList()).ToList();
        public void AddBoundaryLoop(params BoundarySegment[] segments) => loops.Add(segments);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>Volume = Area × Unbounded Height (as with volume computation on).</summary>
    public class Room : SpatialElement
    {
        public Room(string name, string number, Level level = null, double unboundedHeight = 0) : base(BuiltInCategory.OST_Rooms, name, number, level)
        {
            AddParameter(BuiltInParameter.ROOM_HEIGHT, StorageType.Double, unboundedHeight, ParameterType.Length, true);
            Computed(BuiltInParameter.ROOM_VOLUME, StorageType.Double, () => Volume, ParameterType.Volume);
            for (var p = BuiltInParameter.ROOM_OCCUPANCY; p <= BuiltInParameter.ROOM_FINISH_FLOOR; p++) AddStrings(p);
        }
        public double UnboundedHeight => get_Parameter(BuiltInParameter.ROOM_HEIGHT).AsDouble();
        public double Volume => Area * UnboundedHeight;
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        public Space(string name, string number, Level level = null) : base(BuiltInCategory.OST_MEPSpaces, name, number, level) { }
    }
}
