using Xunit;

namespace RPGView.Tests
{
    public class SampleGameTests
    {
        [Fact]
        public void SampleGameStartsOnTheStartPointsMapAndPosition()
        {
            Scene s = SampleData.NewGame();
            SampleData.Ticks(s, 20);
            Assert.Equal(s.scn.astart.map, s.act_map);
            Assert.Equal("Town", s.so.map_name);
            Assert.Equal(s.scn.astart.pos_x, s.p.amc.Trans.X, 1);
            Assert.Equal(s.scn.astart.pos_y, s.p.amc.Trans.Y, 1);

            // a thing without a model (the workbench) is disposed as a person is, its spots too
            ActorInfo bench = s.ac.Find(a => a.pers.name == "Workbench");
            Assert.Null(bench.mod);
            bench.Dispose();
            Assert.Empty(bench.spot2);
        }
    }
}
