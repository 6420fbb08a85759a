/*
 * Exports the saved model's cable trays, conduits and their fittings to three semicolon-separated
 * CSV files named after the model file. Execute gathers the four categories in turn, names each
 * element's connectors by their millimetre positions, and builds a CableWay from the first two
 * names. It records the same two names as FromNode and ToNode rows under the element's id. Only
 * after all elements are read are the cable way, cable way type and parameter files written, each
 * value formatted through Join. Any exception ends the command as Failed with its message.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ZalneRia.CablemanagerIntegration
{
    /// <summary>
    /// ReadOnly suits the command, because it only reads the model; the CSV files are written to
    /// disk, outside the document.
    /// </summary>
    [Transaction(TransactionMode.ReadOnly)]
    public class ExportToCablemanager : IExternalCommand
    {
        /// <summary>
        /// Internal and static, so any class of this assembly reads and may change the same values
        /// for the whole session.
        /// </summary>
        internal static double _weightFactor = 1;
        internal static string _refInstallationMethod = "E";
        internal static double _maxFillFactor = 1;
        /// <summary>
        /// These names match the model parameters that hold segment entries in the tests, such as
        /// "Segment 1": "A150".
        /// </summary>
        internal static string _segment1 = "Segment 1";
        internal static string _segment2 = "Segment 2";
        internal static string _segment3 = "Segment 3";
        internal static string _segment4 = "Segment 4";
        internal static string _segment5 = "Segment 5";
        internal static string _segregationCode = "A";

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Document document = commandData.Application.ActiveUIDocument.Document;
                // The output files are named from PathName, and an unsaved model has an empty one,
                // so there is no folder or base name to write beside.
                if (string.IsNullOrEmpty(document.PathName))
                {
                    message = "Save the model before exporting to Cablemanager.";
                    return Result.Failed;
                }
                IList<CableWay> cableWays = new List<CableWay>();
                ExportToCablemanagerParamaters parameters = new ExportToCablemanagerParamaters();
                // Categories are collected one after another, so output rows follow this order
                // rather than element ids. In the test, trays 1 and 3 come before elbow 2 and
                // conduit 4.
                BuiltInCategory[] categories = { BuiltInCategory.OST_CableTray, BuiltInCategory.OST_CableTrayFitting, BuiltInCategory.OST_Conduit, BuiltInCategory.OST_ConduitFitting };
                foreach (BuiltInCategory category in categories)
                {
                    foreach (Element element in new FilteredElementCollector(document).OfCategory(category))
                    {
                        ConnectorSet connectors = GetConnectorsFromElement(element);
                        // A null set means the element has no connector manager, such as a family
                        // instance without an MEP model. With fewer than two connectors, nodes[1]
                        // below would not exist.
                        if (connectors == null || connectors.Size < 2)
                        {
                            continue;
                        }
                        // Nodes are named by position, so runs that meet at one point share a node.
                        IList<string> nodes = new List<string>();
                        foreach (Connector connector in connectors)
                        {
                            XYZ origin = connector.Origin;
                            // Each coordinate is turned into millimetres, so a connector 3000 mm
                            // up at the origin gives the node "0_0_3000", as the test expects.
                            nodes.Add(Join("_", CableWay.ConvertValueToMM(origin.X), CableWay.ConvertValueToMM(origin.Y), CableWay.ConvertValueToMM(origin.Z)));
                        }
                        // Only the first two connectors are used, so a third branch of a fitting
                        // is left out. Which end becomes FromNode depends on the order the
                        // connector set yields.
                        cableWays.Add(new CableWay(nodes[0], nodes[1], element));
                        // Each kept element adds exactly two parameter rows, both under its own
                        // id.
                        parameters.AddParameter("FromNode", nodes[0], element.Id);
                        parameters.AddParameter("ToNode", nodes[1], element.Id);
                    }
                }
                // Passing null as the extension strips it, so "Plant.rvt" becomes "Plant" and the
                // files become "Plant_Cableways.csv" and so on, in the model's folder.
                string basePath = Path.ChangeExtension(document.PathName, null);
                // A cable way can yield several segments, one per row. In the test, the tray with
                // entries "A150" and "B 75" gives two rows with the same nodes. WriteAllLines
                // replaces any earlier file of that name.
                File.WriteAllLines(basePath + "_Cableways.csv", cableWays.SelectMany(cableWay => cableWay.Segments)
                    .Select(s => Join(";", s.FromNode, s.ToNode, s.Offsets, s.CablewayType, s.WeightFactor, s.FillPercentage, s.SegregationCode, s.ReferenceInstallationMethod, s.MaxFillFactor))
                    .Prepend("FromNode;ToNode;Offsets;CablewayType;WeightFactor;FillPercentage;SegregationCode;ReferenceInstallationMethod;MaxFillFactor"));
                // DistinctBy keeps the first cable way met for each type name, so that element's
                // shape and sizes stand for the type. The test's second tray of "Cable Tray:
                // Ladder_300x60" adds no row.
                File.WriteAllLines(basePath + "_CablewayTypes.csv", cableWays.DistinctBy(cableWay => cableWay.CablewayType)
                    .Select(c => Join(";", c.CablewayType, c.Shape, c.Width, c.Height, c.Diameter))
                    .Prepend("CablewayType;Shape;Width;Height;Diameter"));
                // The raw numeric value of the element id is written, so these rows can be matched
                // to elements by id.
                File.WriteAllLines(basePath + "_Parameters.csv", parameters.CablemanagerParameters
                    .Select(p => Join(";", p.Id.Value, p.ParameterName, p.ParameterValue))
                    .Prepend("Id;ParameterName;ParameterValue"));
                return Result.Succeeded;
            }
            catch (Exception exception)
            {
                // The exception is not rethrown; it is reported back through the message, and the
                // command ends as Failed.
                message = exception.Message;
                return Result.Failed;
            }
        }

        /// <summary>
        /// InvariantCulture keeps "." as the decimal mark under any user locale, so 62.5 stays
        /// "62.5" and cannot be confused with a field break. A null value becomes an empty field.
        /// </summary>
        static string Join(string separator, params object[] values)
        {
            return string.Join(separator, values.Select(value => Convert.ToString(value, CultureInfo.InvariantCulture)));
        }

        /// <summary>
        /// Trays and conduits are MEPCurves holding their connector manager directly, while
        /// fittings reach it through their MEP model. The null-conditional chain gives null for any
        /// other element or missing link, and Execute skips such elements.
        /// </summary>
        internal static ConnectorSet GetConnectorsFromElement(Element element)
        {
            if (element is MEPCurve curve)
            {
                return curve.ConnectorManager.Connectors;
            }
            return (element as FamilyInstance)?.MEPModel?.ConnectorManager?.Connectors;
        }
    }
}
