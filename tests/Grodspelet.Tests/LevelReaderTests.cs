using System.IO;
using Xunit;
using Grodspelet.World;

namespace Grodspelet.Tests
{
    public class LevelReaderTests
    {
        [Fact]
        public void SoundsFileMapsMessagesToCuesPerKind()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "enemyDied\n-na:EnemyDie\n-jelly:JellyPop\n\nstartBoost\n-doodle:Boost\n");

            var sounds = new LevelReader().ReadSounds(path);

            Assert.Equal("JellyPop", sounds[Msgs.enemyDied][ObjectArt.jelly]);
            Assert.Equal("EnemyDie", sounds[Msgs.deathBubble][ObjectArt.na]);
            Assert.Equal("Boost", sounds[Msgs.startBoost][ObjectArt.player]);
        }
    }
}
