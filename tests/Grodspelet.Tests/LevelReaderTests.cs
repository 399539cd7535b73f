/*
 * Checks that LevelReader parses a sounds file written to a temporary path. Through a full game
 * start, it also checks that each shipped wave holds exactly the enemies its Enemies line names,
 * in order.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;
using Grodspelet.Screens;
using Grodspelet.World;

namespace Grodspelet.Tests
{
    public class LevelReaderTests
    {
        [Fact]
        public void SoundsFileMapsMessagesToCuesPerKind()
        {
            string path = Path.GetTempFileName();
            // A message name line comes first, then one "-art:cue" line per kind; a blank line
            // ends the block.
            File.WriteAllText(path, "enemyDied\n-na:EnemyDie\n-jelly:JellyPop\n\nstartBoost\n-doodle:Boost\n");

            var sounds = new LevelReader().ReadSounds(path);

            Assert.Equal("JellyPop", sounds[Msgs.enemyDied][ObjectArt.jelly]);
            // deathBubble is enemyDied's number, 112, and player is doodle's, so lookups by either
            // name find the same entries.
            Assert.Equal("EnemyDie", sounds[Msgs.deathBubble][ObjectArt.na]);
            Assert.Equal("Boost", sounds[Msgs.startBoost][ObjectArt.player]);
        }

        [Fact]
        public void EveryShippedWaveHoldsEachEnemyItsLineNames()
        {
            var h = new GameHarness();
            // These fields are read by reflection from the screen the harness started.
            var manager = typeof(GameScreen).GetField("objectManager", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(h.Screen);
            var waves = (List<Wave>)typeof(ObjectManager).GetField("waves", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
            foreach (string line in File.ReadLines(Grodspelet.content.RootDirectory + "/Medium/Waves.txt").Where(l => l.StartsWith("Enemies:")))
            {
                // A line "Enemies:N,a,b" splits into N, which must match exactly one wave's
                // StartingPoint, and the names. Both sides are lowercased, so order and count must
                // match, but case need not.
                string[] row = line.Split(':', ',');
                var wave = waves.Single(w => w.StartingPoint == int.Parse(row[1]));
                Assert.Equal(row.Skip(2).Select(n => n.Trim().ToLower()), wave.enemies.Select(e => e.Art.ToString().ToLower()));
            }
        }
    }
}
