// Stand-in for the Revit API (Revit is a CAD host program, not rebuilt here), written for this
// project's callers: parameters, definitions, units, the shared parameter file (a real
// tab-separated text file) and parameter bindings to categories.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum ParameterType { Invalid, Text, Integer, Number, Length, Area, Volume, Angle, URL, Material, YesNo, MultilineText }
    public enum UnitType { UT_Undefined = -2, UT_Length = 0, UT_Area, UT_Volume, UT_Number }
    public enum DisplayUnitType
    {
        DUT_UNDEFINED = -2, DUT_METERS = 0, DUT_CENTIMETERS, DUT_MILLIMETERS, DUT_DECIMAL_FEET, DUT_SQUARE_FEET,
        DUT_SQUARE_METERS, DUT_CUBIC_FEET, DUT_CUBIC_METERS, DUT_GENERAL
    }
    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA, PG_IDENTITY_DATA, PG_GEOMETRY, PG_TEXT, PG_CONSTRAINTS, PG_GENERAL }

    public enum BuiltInParameter
    {
        INVALID = -1,
        SYMBOL_NAME_PARAM = -1001000, ALL_MODEL_TYPE_NAME, ALL_MODEL_FAMILY_NAME, ELEM_TYPE_PARAM, ELEM_FAMILY_PARAM,
        ELEM_FAMILY_AND_TYPE_PARAM, ALL_MODEL_INSTANCE_COMMENTS, ALL_MODEL_MARK, HOST_AREA_COMPUTED, CURVE_ELEM_LENGTH,
        WALL_USER_HEIGHT_PARAM, WALL_ATTR_WIDTH_PARAM, FUNCTION_PARAM, ROOM_NAME, ROOM_NUMBER, ROOM_AREA, ROOM_PERIMETER,
        ROOM_VOLUME, ROOM_HEIGHT, ROOM_LEVEL_ID, ROOM_OCCUPANCY, ROOM_DEPARTMENT, ROOM_FINISH_BASE, ROOM_FINISH_CEILING,
        ROOM_FINISH_WALL, ROOM_FINISH_FLOOR, PROJECT_ORGANIZATION_NAME, PROJECT_ORGANIZATION_DESCRIPTION,
        PROJECT_BUILDING_NAME, PROJECT_AUTHOR, PROJECT_ADDRESS, PROJECT_NAME, PROJECT_NUMBER
    }

    static class Units
    {
        // Definition.Name of each BuiltInParameter, in enum order.
        static readonly string[] labels =
        {
            "Type Name", "Type Name", "Family Name", "Type", "Family", "Family and Type", "Comments", "Mark", "Area", "Length",
            "Unconnected Height", "Width", "Function", "Name", "Number", "Area", "Perimeter", "Volume", "Unbounded Height",
            "Level", "Occupancy", "Department", "Base Finish", "Ceiling Finish", "Wall Finish", "Floor Finish",
            "Organization Name", "Organization Description", "Building Name", "Author", "Project Address", "Project Name",
            "Project Number"
        };
        internal static string Label(BuiltInParameter p) => labels[p - BuiltInParameter.SYMBOL_NAME_PARAM];

        internal static UnitType UnitOf(ParameterType t) => t switch
        {
            ParameterType.Length => UnitType.UT_Length, ParameterType.Area => UnitType.UT_Area,
            ParameterType.Volume => UnitType.UT_Volume, ParameterType.Number => UnitType.UT_Number, _ => UnitType.UT_Undefined
        };

        // Display units of a metric project.
        internal static DisplayUnitType DisplayOf(UnitType u) => u switch
        {
            UnitType.UT_Length => DisplayUnitType.DUT_MILLIMETERS, UnitType.UT_Area => DisplayUnitType.DUT_SQUARE_METERS,
            UnitType.UT_Volume => DisplayUnitType.DUT_CUBIC_METERS, UnitType.UT_Number => DisplayUnitType.DUT_GENERAL,
            _ => DisplayUnitType.DUT_UNDEFINED
        };

        internal static StorageType StorageOf(ParameterType t) => t switch
        {
            ParameterType.Invalid => StorageType.None,
            ParameterType.Text or ParameterType.URL or ParameterType.MultilineText => StorageType.String,
            ParameterType.Integer or ParameterType.YesNo => StorageType.Integer,
            ParameterType.Material => StorageType.ElementId,
            _ => StorageType.Double
        };

        internal static ParameterType DefaultType(StorageType s) => s switch
        {
            StorageType.String => ParameterType.Text, StorageType.Integer => ParameterType.Integer,
            StorageType.Double => ParameterType.Number, _ => ParameterType.Invalid
        };

        internal static object Normalize(StorageType s, object v) => s switch
        {
            StorageType.Double => Convert.ToDouble(v ?? 0.0, CultureInfo.InvariantCulture),
            StorageType.Integer => Convert.ToInt32(v ?? 0, CultureInfo.InvariantCulture),
            StorageType.String => v?.ToString(),
            StorageType.ElementId => v as ElementId ?? (v as Element)?.Id ?? ElementId.InvalidElementId,
            _ => null
        };
    }

    public static class UnitUtils
    {
        static double Factor(DisplayUnitType u) => u switch
        {
            DisplayUnitType.DUT_METERS => 0.3048, DisplayUnitType.DUT_CENTIMETERS => 30.48,
            DisplayUnitType.DUT_MILLIMETERS => 304.8, DisplayUnitType.DUT_SQUARE_METERS => 0.09290304,
            DisplayUnitType.DUT_CUBIC_METERS => 0.028316846592,
            DisplayUnitType.DUT_DECIMAL_FEET or DisplayUnitType.DUT_SQUARE_FEET or DisplayUnitType.DUT_CUBIC_FEET
                or DisplayUnitType.DUT_GENERAL => 1,
            _ => throw new Exceptions.ArgumentException("Invalid display unit type " + u)
        };
        public static double ConvertFromInternalUnits(double value, DisplayUnitType unit) => value * Factor(unit);
        public static double ConvertToInternalUnits(double value, DisplayUnitType unit) => value / Factor(unit);
    }

    public abstract class Definition
    {
        internal Definition(string name, ParameterType type) { Name = name; ParameterType = type; }
        public string Name { get; }
        public ParameterType ParameterType { get; }
        public UnitType UnitType => Units.UnitOf(ParameterType);
    }

    /// <summary>Definition of every parameter on an element; BuiltInParameter is INVALID unless built in.</summary>
    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, ParameterType type, BuiltInParameter bip) : base(name, type) { BuiltInParameter = bip; }
        public BuiltInParameter BuiltInParameter { get; }
    }

    /// <summary>A definition in a shared parameter file.</summary>
    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ParameterType type, Guid guid, DefinitionGroup group, bool visible)
            : base(name, type) { GUID = guid; OwnerGroup = group; Visible = visible; }
        public Guid GUID { get; }
        public DefinitionGroup OwnerGroup { get; }
        public bool Visible { get; }
    }

    public class Parameter
    {
        readonly InternalDefinition def;
        object value;
        internal Func<object> Getter; // computed value, read-only (e.g. a wall's length)
        internal Func<string> Text;   // value string (e.g. "Basic Wall" for Family)
        internal string[] Labels;     // value strings of an integer enumeration

        internal Parameter(Element owner, InternalDefinition definition, StorageType storage, object v, bool readOnly)
        {
            Element = owner; def = definition; StorageType = storage; value = Units.Normalize(storage, v); IsReadOnly = readOnly;
        }

        public Definition Definition => def;
        public Element Element { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; internal set; }
        public bool IsShared { get; internal set; }
        public Guid GUID { get; internal set; }
        /// <summary>Negative for built-in parameters, else the id of the parameter's definition in the document.</summary>
        public ElementId Id => def.BuiltInParameter != BuiltInParameter.INVALID ? new ElementId((int)def.BuiltInParameter)
            : Element?.Document?.ParameterId(def.Name) ?? ElementId.InvalidElementId;
        public DisplayUnitType DisplayUnitType => Units.DisplayOf(def.UnitType);
        object Value => Getter != null ? Units.Normalize(StorageType, Getter()) : value;

        public double AsDouble() => StorageType == StorageType.Double ? (double)Value : 0.0;
        public int AsInteger() => StorageType == StorageType.Integer ? (int)Value : 0;
        public string AsString() => StorageType == StorageType.String ? (string)Value : null;
        public ElementId AsElementId() => StorageType == StorageType.ElementId ? (ElementId)Value : ElementId.InvalidElementId;

        /// <summary>Element ids give the element's name, doubles a number in display units, Yes/No "Yes"/"No".</summary>
        public string AsValueString()
        {
            if (Text != null) return Text();
            int i = AsInteger();
            var dut = DisplayUnitType;
            return StorageType switch
            {
                StorageType.String => AsString(),
                StorageType.ElementId => Element?.Document?.GetElement(AsElementId())?.Name,
                StorageType.Integer when def.ParameterType == ParameterType.YesNo => i != 0 ? "Yes" : "No",
                StorageType.Integer => Labels != null && i >= 0 && i < Labels.Length ? Labels[i] : i.ToString(CultureInfo.InvariantCulture),
                StorageType.Double => (dut == DisplayUnitType.DUT_UNDEFINED ? AsDouble() : UnitUtils.ConvertFromInternalUnits(AsDouble(), dut))
                    .ToString("0.###", CultureInfo.InvariantCulture),
                _ => null
            };
        }

        /// <summary>Set throws ModificationOutsideTransactionException when the element is in a document without an
        /// open transaction; returns false for a read-only parameter or another storage type.</summary>
        public bool Set(double value) => Store(StorageType.Double, value);
        public bool Set(int value) => Store(StorageType.Integer, value);
        public bool Set(string value) => Store(StorageType.String, value);
        public bool Set(ElementId value) => Store(StorageType.ElementId, value ?? ElementId.InvalidElementId);

        bool Store(StorageType storage, object v)
        {
            var doc = Element?.Document;
            doc?.CheckModifiable();
            if (IsReadOnly || Getter != null || storage != StorageType) return false;
            var old = value;
            value = v;
            doc?.RecordUndo(() => value = old);
            return true;
        }

        internal void Reset(object v, bool readOnly) { Getter = null; value = Units.Normalize(StorageType, v); IsReadOnly = readOnly; }
    }

    public class ParameterSet : ItemArray<Parameter> { }

    /// <summary>An opened shared parameter file; each Create writes the whole file back.</summary>
    public class DefinitionFile
    {
        internal DefinitionFile(string path) { Filename = path; Groups = new DefinitionGroups(this); }
        public string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal static DefinitionFile Read(string path)
        {
            var file = new DefinitionFile(path);
            var lines = File.ReadAllLines(path).Select(l => l.Split('\t')).ToList();
            foreach (var f in lines.Where(f => f[0] == "GROUP" && f.Length >= 3))
                file.Groups.Items.Add(new DefinitionGroup(file, f[1], f[2]));
            foreach (var f in lines.Where(f => f[0] == "PARAM" && f.Length >= 7))
            {
                var group = file.Groups.FirstOrDefault(g => g.Id == f[5]);
                Enum.TryParse(f[3], true, out ParameterType type);
                group?.Definitions.Items.Add(new ExternalDefinition(f[2], type, Guid.Parse(f[1]), group, f[6] != "0"));
            }
            return file;
        }

        internal void Save()
        {
            var sb = new StringBuilder("# This is a shared parameter file.\r\n# Do not edit manually.\r\n*GROUP\tID\tNAME\r\n");
            foreach (var g in Groups) sb.Append($"GROUP\t{g.Id}\t{g.Name}\r\n");
            sb.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\r\n");
            foreach (var g in Groups)
                foreach (ExternalDefinition d in g.Definitions)
                    sb.Append($"PARAM\t{d.GUID:D}\t{d.Name}\t{d.ParameterType.ToString().ToUpperInvariant()}\t\t{g.Id}\t{(d.Visible ? 1 : 0)}\r\n");
            File.WriteAllText(Filename, sb.ToString());
        }
    }

    public class DefinitionGroups : ItemArray<DefinitionGroup>
    {
        readonly DefinitionFile file;
        internal DefinitionGroups(DefinitionFile owner) { file = owner; }
        /// <summary>The group of that name, or null.</summary>
        public DefinitionGroup get_Item(string name) => Items.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null) throw new Exceptions.ArgumentException("Group " + name + " exists already.");
            var id = Items.Select(g => int.Parse(g.Id, CultureInfo.InvariantCulture)).DefaultIfEmpty(0).Max() + 1;
            var group = new DefinitionGroup(file, id.ToString(CultureInfo.InvariantCulture), name);
            Items.Add(group);
            file.Save();
            return group;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string id, string name) { OwnerFile = file; Id = id; Name = name; Definitions = new Definitions(this); }
        internal string Id { get; }
        public string Name { get; }
        public DefinitionFile OwnerFile { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : ItemArray<Definition>
    {
        readonly DefinitionGroup group;
        internal Definitions(DefinitionGroup owner) { group = owner; }
        /// <summary>The definition of that name, or null.</summary>
        public Definition get_Item(string name) => Items.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (get_Item(options.Name) != null) throw new Exceptions.ArgumentException("Parameter " + options.Name + " exists already.");
            var d = new ExternalDefinition(options.Name, options.Type, options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID, group, options.Visible);
            Items.Add(d);
            group.OwnerFile.Save();
            return d;
        }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type) { Name = name; Type = type; }
        public string Name { get; set; }
        public ParameterType Type { get; set; }
        public Guid GUID { get; set; }
        public bool Visible { get; set; } = true;
    }

    public abstract class Binding { }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories ?? new CategorySet(); }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding { public InstanceBinding(CategorySet categories = null) : base(categories) { } }

    public class CategorySet : ItemArray<Category>
    {
        public bool Insert(Category category)
        {
            if (category == null || Contains(category)) return false;
            Items.Add(category);
            return true;
        }
        public override bool Contains(Category category) => category != null && Items.Any(c => c.Id == category.Id);
    }

    /// <summary>The document's bindings, keyed by definition name. Insert gives every instance element, present and
    /// future, of the bound categories the parameter.</summary>
    public class BindingMap
    {
        internal class Entry { public Definition Definition; public ElementBinding Binding; public BuiltInParameterGroup Group; }
        readonly Document doc;
        internal readonly List<Entry> Entries = new List<Entry>();
        internal BindingMap(Document document) { doc = document; }

        public int Size => Entries.Count;
        public bool IsEmpty => Entries.Count == 0;
        Entry Find(Definition d) => Entries.FirstOrDefault(e => e.Definition.Name == d?.Name);
        public bool Contains(Definition key) => Find(key) != null;
        public Binding get_Item(Definition key) => Find(key)?.Binding;
        public bool Insert(Definition key, Binding item) => Insert(key, item, BuiltInParameterGroup.PG_DATA);

        /// <summary>False when a definition of that name is bound already.</summary>
        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (key == null || !(item is ElementBinding binding)) throw new Exceptions.ArgumentException("Invalid definition or binding.");
            doc.CheckModifiable();
            if (Contains(key)) return false;
            var entry = new Entry { Definition = key, Binding = binding, Group = parameterGroup };
            Entries.Add(entry);
            doc.RecordUndo(() => Entries.Remove(entry));
            foreach (var e in doc.Elements.ToList()) doc.Attach(e, entry);
            return true;
        }
    }
}
