// Stands in for Autodesk's Revit API (RevitAPI.dll, RevitAPIUI.dll): the members that the add-in
// calls, under their real names. Setters and constructors that build a model are the stand-in's own.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory { OST_CableTray, OST_CableTrayFitting, OST_Conduit, OST_ConduitFitting }

    public enum BuiltInParameter { ELEM_FAMILY_AND_TYPE_PARAM }

    public enum ConnectorProfileType { Round, Rectangular }

    /// <summary>
    /// Opens a model from JSON such as {"elements":[{"id":1,"category":"OST_CableTray","type":"Cable Tray: Ladder",
    /// "parameters":{"Segment 1":"A150"},"connectors":[{"width":300,"height":60,"x":0,"y":0,"z":3000},
    /// {"diameter":25,"x":0,"y":0,"z":3000}]}]}. Sizes and coordinates are millimetres; a connector with
    /// "diameter" is round, else rectangular. Cable trays and conduits become MEPCurves, their fittings
    /// FamilyInstances. PathName "" is a model never saved.
    /// </summary>
    public class Document
    {
        internal List<Element> Elements = new List<Element>();

        public Document(string pathName, string json)
        {
            PathName = pathName;
            foreach (JsonElement item in JsonDocument.Parse(json).RootElement.GetProperty("elements").EnumerateArray())
            {
                ConnectorManager manager = new ConnectorManager();
                foreach (JsonElement entry in item.GetProperty("connectors").EnumerateArray())
                {
                    Connector connector = new Connector();
                    connector.Origin = new XYZ { X = Feet(entry, "x"), Y = Feet(entry, "y"), Z = Feet(entry, "z") };
                    if (entry.TryGetProperty("diameter", out _))
                    {
                        connector.Shape = ConnectorProfileType.Round;
                        connector.Radius = Feet(entry, "diameter") / 2;
                    }
                    else
                    {
                        connector.Shape = ConnectorProfileType.Rectangular;
                        connector.Width = Feet(entry, "width");
                        connector.Height = Feet(entry, "height");
                    }
                    manager.Connectors.Items.Add(connector);
                }
                BuiltInCategory category = Enum.Parse<BuiltInCategory>(item.GetProperty("category").GetString());
                Element element = category == BuiltInCategory.OST_CableTray || category == BuiltInCategory.OST_Conduit
                    ? new MEPCurve { ConnectorManager = manager }
                    : new FamilyInstance { MEPModel = new MEPModel { ConnectorManager = manager } };
                element.Id = new ElementId { Value = item.GetProperty("id").GetInt64() };
                element.Category = category;
                element.TypeName = item.GetProperty("type").GetString();
                foreach (JsonProperty parameter in item.GetProperty("parameters").EnumerateObject())
                {
                    element.Values[parameter.Name] = parameter.Value.GetString();
                }
                Elements.Add(element);
            }
        }

        static double Feet(JsonElement entry, string name) => entry.GetProperty(name).GetDouble() / UnitTypeId.Millimeters.UnitsPerFoot;

        public string PathName { get; }
    }

    public class ElementId
    {
        public long Value { get; internal set; }
    }

    public class Element
    {
        internal BuiltInCategory Category;
        internal string TypeName;
        internal Dictionary<string, string> Values = new Dictionary<string, string>();

        public ElementId Id { get; internal set; }

        /// <summary>
        /// The argument is ignored and the type name is returned for any parameter id; Revit
        /// returns the parameter the id names, or null if the element has none.
        /// </summary>
        public Parameter get_Parameter(BuiltInParameter parameterId) => new Parameter { Value = TypeName };

        public Parameter LookupParameter(string name) => Values.TryGetValue(name, out string value) ? new Parameter { Value = value } : null;
    }

    public class MEPCurve : Element
    {
        public ConnectorManager ConnectorManager { get; internal set; }
    }

    public class FamilyInstance : Element
    {
        public MEPModel MEPModel { get; internal set; }
    }

    public class MEPModel
    {
        public ConnectorManager ConnectorManager { get; internal set; }
    }

    public class ConnectorManager
    {
        public ConnectorSet Connectors { get; } = new ConnectorSet();
    }

    public class ConnectorSet : IEnumerable
    {
        internal List<Connector> Items = new List<Connector>();

        public int Size => Items.Count;

        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class Connector
    {
        public ConnectorProfileType Shape { get; internal set; }
        public double Radius { get; internal set; }
        public double Width { get; internal set; }
        public double Height { get; internal set; }
        public XYZ Origin { get; internal set; }
    }

    public class XYZ
    {
        public double X { get; internal set; }
        public double Y { get; internal set; }
        public double Z { get; internal set; }
    }

    public class Parameter
    {
        internal string Value;

        public bool HasValue => Value != null;

        public string AsString() => Value;

        /// <summary>
        /// The stored text is returned as is; in Revit, AsValueString formats the value with units
        /// following the document's settings.
        /// </summary>
        public string AsValueString() => Value;
    }

    public class ForgeTypeId
    {
        internal double UnitsPerFoot;
    }

    public static class UnitTypeId
    {
        public static ForgeTypeId Millimeters { get; } = new ForgeTypeId { UnitsPerFoot = 304.8 };
    }

    public static class UnitUtils
    {
        // Revit keeps lengths in feet.
        public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value * unitTypeId.UnitsPerFoot;
    }

    public class ElementSet
    {
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        IEnumerable<Element> elements;

        /// <summary>
        /// This collector can be enumerated without any filter applied, listing every element;
        /// Revit throws when an unfiltered collector is iterated.
        /// </summary>
        public FilteredElementCollector(Document document) => elements = document.Elements;

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            elements = elements.Where(element => element.Category == category);
            return this;
        }

        public IEnumerator<Element> GetEnumerator() => elements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { ReadOnly }

    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is ignored, so nothing stops a ReadOnly command from changing the model,
        /// whereas Revit refuses to start transactions for such a command.
        /// </summary>
        public TransactionAttribute(TransactionMode mode)
        {
        }
    }
}

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Revit's Result also has Cancelled = 1, which this stub leaves out.
    /// </summary>
    public enum Result { Failed = -1, Succeeded = 0 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        public UIDocument ActiveUIDocument { get; set; }
    }

    public class UIDocument
    {
        public Autodesk.Revit.DB.Document Document { get; set; }
    }
}
