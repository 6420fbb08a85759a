/*
 * Checks how CableWay handles a conduit reducer with round connectors of 32 and 25 mm. Its type is
 * named by the larger diameter, and each segment entry becomes a code with a fill share.
 */
using Autodesk.Revit.DB;
using System.Linq;
using Xunit;

namespace ZalneRia.CablemanagerIntegration.Tests
{
    public class CableWayTests
    {
        [Fact]
        public void ReducingRoundFittingIsNamedByItsLargerDiameterAndFilledAsShareOfIt()
        {
            Document document = new Document("", @"{""elements"":[{""id"":1,""category"":""OST_ConduitFitting"",""type"":""Reducer: PVC"",
                ""parameters"":{""Segment 1"":""Ä20"",""Segment 2"":""C""},
                ""connectors"":[{""diameter"":32,""x"":0,""y"":0,""z"":0},{""diameter"":25,""x"":0,""y"":0,""z"":0}]}]}");

            CableWay cableWay = new CableWay("a", "b", new FilteredElementCollector(document).First());

            Assert.Equal("Diameter", cableWay.Shape);
            // Going by the test's name, "Ä20" fills 20 of the larger 32 mm, or 62.5 percent, while
            // "C", with no number, expects 100.
            Assert.Equal(new[] { ("Ä", 62.5), ("C", 100.0) }, cableWay.Segments.Select(s => (s.SegregationCode, s.FillPercentage)));
            Assert.All(cableWay.Segments, s => Assert.Equal(("a", "b", 0, "Reducer: PVC_32", 1.0, "E", 1.0),
                (s.FromNode, s.ToNode, s.Offsets, s.CablewayType, s.WeightFactor, s.ReferenceInstallationMethod, s.MaxFillFactor)));
        }
    }
}
