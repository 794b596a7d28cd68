using Xunit;

// The tests drive the program's statics (engine, settings, the stand-in loop): one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalvaRen.Tests
{
    static class TestSettings
    {
        /// <summary>The settings outlive a scene: drops the listeners of the last one.</summary>
        public static void DropListeners()
        {
            typeof(SettingManager).GetField("PropertyChanged", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(SettingManager.Ins, (System.ComponentModel.PropertyChangedEventHandler)delegate { });
        }
    }

    public class BuildTests
    {
        [Fact]
        public void TileDataReadsBothPlanes()
        {
            // Row 0: low plane has the leftmost pixel set, high plane the rightmost.
            var t = new TileData { low = 0x80, high = 0x01 };
            Assert.Equal(1, t.GetColor(0, 0));
            Assert.Equal(2, t.GetColor(7, 0));
        }
    }
}
