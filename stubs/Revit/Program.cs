// Stands in for Revit: opens a model, loads the command that the .addin manifest names and runs it.
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Revit
{
    internal class Program
    {
        static int Main(string[] args)
        {
            string pathName = Path.GetFullPath(args[0]);
            Document document = new Document(pathName, File.ReadAllText(pathName));
            // Only the first AddIn entry of a manifest in the program's own folder is loaded,
            // whereas Revit loads every entry of the manifests in its add-in folders.
            XElement addIn = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "CablemanagerIntegration.addin")).Root.Element("AddIn");
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, addIn.Element("Assembly").Value));
            IExternalCommand command = (IExternalCommand)assembly.CreateInstance(addIn.Element("FullClassName").Value);
            ExternalCommandData commandData = new ExternalCommandData { Application = new UIApplication { ActiveUIDocument = new UIDocument { Document = document } } };
            string message = "";
            Result result = command.Execute(commandData, ref message, new ElementSet());
            Console.WriteLine($"{addIn.Element("Name").Value}: {result} {message}".TrimEnd());
            return result == Result.Succeeded ? 0 : 1;
        }
    }
}
