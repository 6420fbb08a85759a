/*
 * Reads a Revit element's connector sizes and segment parameters and turns them into a cable way
 * record with one or more segments. The constructor first measures width, height and diameter from
 * the connectors. It then picks a round or rectangular type label and copies shared settings from
 * static members of ExportToCablemanager. Only after that does it build the segments. Each filled
 * segment parameter gives one CablewaySegment, which holds a copy of the way's node names, type
 * and settings plus its own segregation code and fill percentage.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace ZalneRia.CablemanagerIntegration
{
    internal class CableWay
    {
        /// <summary>
        /// Width, Height, Diameter and Offsets must be set before GetSegmentsFromElement runs, because
        /// every segment copies them and the fill percentage divides by Width or Diameter.
        /// </summary>
        public CableWay(string startNode, string endNode, Element element)
        {
            FromNode = startNode;
            ToNode = endNode;
            Offsets = 0;
            Width = GetWidthFromElement(element);
            Height = GetHeightFromElement(element);
            Diameter = GetDiameterFromElement(element);
            // The type label joins the element's family-and-type text with the measured size, so
            // two elements of one type but different sizes get different labels.
            string typeName = element.get_Parameter(BuiltInParameter.ELEM_FAMILY_AND_TYPE_PARAM).AsValueString();
            // A zero diameter means no round connector was found, and the element is then treated
            // as rectangular. For example, width 300 and height 60 give "<typeName>_300x60", while
            // diameter 50 gives "<typeName>_50".
            if (Diameter == 0)
            {
                CablewayType = $"{typeName}_{Width}x{Height}";
                Shape = "Width/Height";
            }
            else
            {
                CablewayType = $"{typeName}_{Diameter}";
                Shape = "Diameter";
            }
            // The settings are read once, here, and copied into every segment below, so setting
            // these properties after construction leaves the segments' copies unchanged.
            WeightFactor = ExportToCablemanager._weightFactor;
            ReferenceInstallationMethod = ExportToCablemanager._refInstallationMethod;
            MaxFillFactor = ExportToCablemanager._maxFillFactor;
            Segments = GetSegmentsFromElement(element);
        }

        /// <summary>
        /// Up to five named parameters are checked in fixed order, and each present, non-blank one
        /// adds a segment in that order. A missing parameter is skipped without error.
        /// </summary>
        IList<CablewaySegment> GetSegmentsFromElement(Element element)
        {
            Parameter parameter1 = element.LookupParameter(ExportToCablemanager._segment1);
            Parameter parameter2 = element.LookupParameter(ExportToCablemanager._segment2);
            Parameter parameter3 = element.LookupParameter(ExportToCablemanager._segment3);
            Parameter parameter4 = element.LookupParameter(ExportToCablemanager._segment4);
            Parameter parameter5 = element.LookupParameter(ExportToCablemanager._segment5);
            IList<CablewaySegment> segments = new List<CablewaySegment>();
            if (parameter1 != null && parameter1.HasValue && !string.IsNullOrWhiteSpace(parameter1.AsString()))
            {
                AddNewSegment(parameter1, segments);
            }
            if (parameter2 != null && parameter2.HasValue && !string.IsNullOrWhiteSpace(parameter2.AsString()))
            {
                AddNewSegment(parameter2, segments);
            }
            if (parameter3 != null && parameter3.HasValue && !string.IsNullOrWhiteSpace(parameter3.AsString()))
            {
                AddNewSegment(parameter3, segments);
            }
            if (parameter4 != null && parameter4.HasValue && !string.IsNullOrWhiteSpace(parameter4.AsString()))
            {
                AddNewSegment(parameter4, segments);
            }
            if (parameter5 != null && parameter5.HasValue && !string.IsNullOrWhiteSpace(parameter5.AsString()))
            {
                AddNewSegment(parameter5, segments);
            }
            // An element with no filled segment parameter still exports one segment, so Segments
            // is never empty.
            if (segments.Count == 0)
            {
                AddNewSegment(null, segments);
            }
            return segments;
        }

        /// <summary>
        /// Each segment takes the node names, offsets, type and settings of this cable way as they
        /// stand now, which is why the constructor calls this last.
        /// </summary>
        void AddNewSegment(Parameter segmentParameter, IList<CablewaySegment> segments)
        {
            string segregationCode;
            double fillPercentage;
            if (segmentParameter != null)
            {
                string value = segmentParameter.AsString();
                segregationCode = GetSegregationCodeFromValue(value);
                fillPercentage = GetFillPercentageFromValue(value);
            }
            else
            {
                // The default segment uses the configured segregation code and claims the full
                // run, 100 percent.
                segregationCode = ExportToCablemanager._segregationCode;
                fillPercentage = 100;
            }
            CablewaySegment newSegment = new CablewaySegment();
            newSegment.FromNode = FromNode;
            newSegment.ToNode = ToNode;
            newSegment.Offsets = Offsets;
            newSegment.CablewayType = CablewayType;
            newSegment.WeightFactor = WeightFactor;
            newSegment.FillPercentage = fillPercentage;
            newSegment.SegregationCode = segregationCode;
            newSegment.ReferenceInstallationMethod = ReferenceInstallationMethod;
            newSegment.MaxFillFactor = MaxFillFactor;
            segments.Add(newSegment);
        }

        /// <summary>
        /// The first digit run in the value is read as a size in millimetres and expressed as a
        /// share of the width, or of the diameter on a round run, e.g. "A150" on a 300 mm tray gives 50.
        /// </summary>
        double GetFillPercentageFromValue(string value)
        {
            int i;
            // With no digits the match is empty, TryParse fails and the entry fills the whole run.
            if (Int32.TryParse(Regex.Match(value, @"\d+").Value, out i))
            {
                return (i / (Diameter == 0 ? Width : Diameter)) * 100;
            }
            return 100;
        }

        /// <summary>
        /// Returns the first run of ASCII letters or characters from U+0080 upward, e.g. "A150"
        /// gives "A". A value with no such characters gives an empty string.
        /// </summary>
        string GetSegregationCodeFromValue(string value)
        {
            return Regex.Match(value, @"[a-zA-Z\u0080-\uFFFF]+").Value;
        }

        /// <summary>
        /// Takes the largest radius among round connectors and doubles it. If there are no round
        /// connectors, maxRadius stays 0 and the result is 0, which the constructor reads as
        /// rectangular.
        /// </summary>
        double GetDiameterFromElement(Element element)
        {
            ConnectorSet connectors = ExportToCablemanager.GetConnectorsFromElement(element);
            if (connectors != null)
            {
                double maxRadius = 0;
                foreach (Connector conn in connectors)
                {
                    if (conn.Shape == ConnectorProfileType.Round)
                    {
                        if (conn.Radius > maxRadius)
                        {
                            maxRadius = conn.Radius;
                        }
                    }
                }
                // A 0.25 ft radius, for example, becomes 0.5 ft, which converts to 152.4 mm and
                // rounds to 152.
                return ConvertValueToMM(maxRadius * 2);
            }
            return 0;
        }

        /// <summary>
        /// Height and width are maximised separately over rectangular connectors, so the two values
        /// may come from different connectors. Round connectors are ignored here.
        /// </summary>
        double GetHeightFromElement(Element element)
        {
            ConnectorSet connectors = ExportToCablemanager.GetConnectorsFromElement(element);
            if (connectors != null)
            {
                double maxHeight = 0;
                foreach (Connector conn in connectors)
                {
                    if (conn.Shape == ConnectorProfileType.Rectangular)
                    {
                        if (conn.Height > maxHeight)
                        {
                            maxHeight = conn.Height;
                        }
                    }
                }
                return ConvertValueToMM(maxHeight);
            }
            return 0;
        }

        double GetWidthFromElement(Element element)
        {
            ConnectorSet connectors = ExportToCablemanager.GetConnectorsFromElement(element);
            if (connectors != null)
            {
                double maxWidth = 0;
                foreach (Connector conn in connectors)
                {
                    if (conn.Shape == ConnectorProfileType.Rectangular)
                    {
                        if (conn.Width > maxWidth)
                        {
                            maxWidth = conn.Width;
                        }
                    }
                }
                return ConvertValueToMM(maxWidth);
            }
            return 0;
        }

        /// <summary>
        /// Converts from Revit internal units, which are feet, to whole millimetres. Math.Round's
        /// default rounding sends exact halves to the even neighbour.
        /// </summary>
        internal static double ConvertValueToMM(double value)
        {
            return Math.Round(UnitUtils.ConvertFromInternalUnits(value, UnitTypeId.Millimeters), 0);
        }

        public double Width { get; }
        public double Height { get; }
        public double Diameter { get; }
        public string FromNode { get; }
        public string ToNode { get; }
        public string Shape { get; }
        public int Offsets { get; }
        public IList<CablewaySegment> Segments { get; }
        public string CablewayType { get; }
        /// <summary>
        /// Only these three settings can be changed after construction. The other properties are
        /// fixed once the constructor returns.
        /// </summary>
        public double WeightFactor { get; internal set; }
        public string ReferenceInstallationMethod { get; internal set; }
        public double MaxFillFactor { get; internal set; }
    }

    /// <summary>
    /// A flat per-segment record. Its fields are plain settable properties filled one by one in
    /// AddNewSegment.
    /// </summary>
    internal class CablewaySegment
    {
        public string FromNode { get; set; }
        public string ToNode { get; set; }
        public int Offsets { get; set; }
        public string CablewayType { get; set; }
        public double WeightFactor { get; set; }
        public double FillPercentage { get; set; }
        public string SegregationCode { get; set; }
        public string ReferenceInstallationMethod { get; set; }
        public double MaxFillFactor { get; set; }
    }
}
