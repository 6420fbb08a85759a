/*
 * Holds one element id together with a parameter name and its value.
 */
using Autodesk.Revit.DB;

namespace ZalneRia.CablemanagerIntegration
{
    internal class CablemanagerParameter
    {
        public ElementId Id { get; set; }
        public string ParameterName { get; set; }
        public string ParameterValue { get; set; }
    }
}
