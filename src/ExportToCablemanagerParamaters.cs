/*
 * Collects parameter name and value pairs, each tagged with an element id, in one public list.
 * Entries stay in the order they were added, and adding the same name twice keeps both.
 */
using System.Collections.Generic;

namespace ZalneRia.CablemanagerIntegration
{
    internal class ExportToCablemanagerParamaters
    {

        public void AddParameter(string parameterName, string parameterValue, Autodesk.Revit.DB.ElementId elementId)
        {
            CablemanagerParameter newParam = new CablemanagerParameter();
            newParam.Id = elementId;
            newParam.ParameterName = parameterName;
            newParam.ParameterValue = parameterValue;
            CablemanagerParameters.Add(newParam);
        }


        public IList<CablemanagerParameter> CablemanagerParameters = new List<CablemanagerParameter>();
    }
}
