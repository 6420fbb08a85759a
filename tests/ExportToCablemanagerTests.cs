/*
 * Runs the export command end to end on model.json, once with a saved path in a new temporary
 * folder and once with an empty path. The first run checks the full contents of all three CSV
 * files, including row order. The second checks the failure result and its message.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;
using Xunit;

namespace ZalneRia.CablemanagerIntegration.Tests
{
    // The sample model: a tray with entries "A150" and "B 75", an elbow, a tray of that type, a conduit.
    public class ExportToCablemanagerTests
    {
        static Result Execute(string pathName, out string message)
        {
            // model.json is read relative to the working directory, so it must sit beside the test
            // binaries. The path is passed in separately, so the same model can act as saved or
            // unsaved.
            Document document = new Document(pathName, File.ReadAllText("model.json"));
            ExternalCommandData commandData = new ExternalCommandData { Application = new UIApplication { ActiveUIDocument = new UIDocument { Document = document } } };
            message = "";
            return new ExportToCablemanager().Execute(commandData, ref message, new ElementSet());
        }

        [Fact]
        public void SavedModelIsWrittenToThreeFilesBesideIt()
        {
            // A fresh folder means no file from another run can be read back, and it gives the
            // model a real directory to write beside.
            string folder = Directory.CreateTempSubdirectory().FullName;

            Assert.Equal(Result.Succeeded, Execute(Path.Combine(folder, "Plant.rvt"), out string message));

            // Rows follow the category order that Execute uses: both trays, then the elbow, then
            // the conduit. Tray 1 gives two rows, fill 50 for "A" and 25 for "B", sharing nodes
            // 0_0_3000 and 5000_0_3000.
            Assert.Equal(new[]
            {
                "FromNode;ToNode;Offsets;CablewayType;WeightFactor;FillPercentage;SegregationCode;ReferenceInstallationMethod;MaxFillFactor",
                "0_0_3000;5000_0_3000;0;Cable Tray: Ladder_300x60;1;50;A;E;1",
                "0_0_3000;5000_0_3000;0;Cable Tray: Ladder_300x60;1;25;B;E;1",
                "5000_300_3000;5000_4000_3000;0;Cable Tray: Ladder_300x60;1;100;A;E;1",
                "5000_0_3000;5000_300_3000;0;Elbow: Ladder_300x60;1;100;A;E;1",
                "0_1000_2500;6000_1000_2500;0;Conduit: Rigid_25;1;80;D;E;1",
            }, File.ReadAllLines(Path.Combine(folder, "Plant_Cableways.csv")));
            // Each type appears once. Rectangular types carry width and height with diameter 0,
            // and the round conduit type carries only its diameter, 25.
            Assert.Equal(new[]
            {
                "CablewayType;Shape;Width;Height;Diameter",
                "Cable Tray: Ladder_300x60;Width/Height;300;60;0",
                "Elbow: Ladder_300x60;Width/Height;300;60;0",
                "Conduit: Rigid_25;Diameter;0;0;25",
            }, File.ReadAllLines(Path.Combine(folder, "Plant_CablewayTypes.csv")));
            // Two rows per element in the same category order, so ids run 1, 3, 2, 4, not sorted.
            Assert.Equal(new[]
            {
                "Id;ParameterName;ParameterValue",
                "1;FromNode;0_0_3000",
                "1;ToNode;5000_0_3000",
                "3;FromNode;5000_300_3000",
                "3;ToNode;5000_4000_3000",
                "2;FromNode;5000_0_3000",
                "2;ToNode;5000_300_3000",
                "4;FromNode;0_1000_2500",
                "4;ToNode;6000_1000_2500",
            }, File.ReadAllLines(Path.Combine(folder, "Plant_Parameters.csv")));
            Directory.Delete(folder, true);
        }

        [Fact]
        public void UnsavedModelFails()
        {
            // An empty path stops the command before anything is collected or written.
            Assert.Equal(Result.Failed, Execute("", out string message));
            Assert.Equal("Save the model before exporting to Cablemanager.", message);
        }
    }
}
