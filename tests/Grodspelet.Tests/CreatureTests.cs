/*
 * Exercises single creature parts on sprites cloned from the game's sprite dictionary, after
 * GameHarness has started the game, so the dictionary, ObjectManager's boss and the current wave
 * exist. Parts get messages through Receive and time through Update inside Run, on the game
 * thread. Results are read afterwards from a Recorder, from the wave's enemy list or from a
 * clone's fields.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using MessageMachine;
using Xunit;
using Grodspelet.Baubles;
using Grodspelet.Behaviours;
using Grodspelet.Creatures;
using Grodspelet.World;

namespace Grodspelet.Tests
{
    /// <summary>
    /// Rules of the creatures' parts, run on the game's own sprites from the shipped config.
    /// </summary>
    public class CreatureTests
    {
        static Enemy Clone(ObjectArt art, Vector2 position)
        {
            // The cast throws InvalidCastException if the art's template sprite is not an Enemy. A
            // velocity of (1, 0) gives each clone rightward motion.
            var e = (Enemy)ObjectManager.spriteDict[art].sprite.CloneDeep();
            e.Position = position;
            e.Velocity = new Vector2(1, 0);
            return e;
        }

        [Fact]
        public void ABossHeadBreathesBubblesAgainOnceAJellyShiftEnds()
        {
            var h = new GameHarness();
            var head = new BBossFrog(ObjectManager.spriteDict[ObjectArt.bMooseHead], Vector2.Zero);
            // spawnFrogBubble is spawnHealthBubble (111), so every health bubble lands here, and
            // the check keeps only those this head sent.
            var bubbles = new Recorder(Msgs.spawnFrogBubble);
            h.Run(() =>
            {
                head.Receive(new Message((int)Msgs.turnToJelly, new BasicParts.Tuple<Vector2, int>(new Vector2(0.1f, 0), 500), null));
                // The loop makes 100 updates of 16 ms against the boss, 1600 ms in all.
                for (int t = 0; t < 1600; t += 16)
                    head.Update(16, ObjectManager.boss);
            });
            Assert.Contains(bubbles.Got, m => m.sender == head);
        }

        [Fact]
        public void AHeadStealPushesTheNewPairApartAndNoPMooseStartsOne()
        {
            var h = new GameHarness();
            var moose = Clone(ObjectArt.moose, new Vector2(300, 300));
            var jelly = Clone(ObjectArt.jelly, new Vector2(300, 340));
            h.Run(() =>
            {
                var steal = new HeadSteal(800, 0, 8);
                steal.Receive(new Message((int)Msgs.collWithJelly, jelly, moose));
                steal.Update(800, moose);
            });
            var first = ObjectManager.currentWave.enemies.Last(e => e.Art == ObjectArt.pMoose);
            var second = ObjectManager.currentWave.enemies.Last(e => e.Art == ObjectArt.pJelly);
            // A dot product above 0 means first's velocity points away from second. For example,
            // with first at (300, 300) and second at (300, 340), the offset is (0, -40), and a
            // velocity of (0, -1) gives 40.
            Assert.True(Vector2.Dot(first.modVelocity, first.Position - second.Position) > 0);

            var pMoose = Clone(ObjectArt.pMoose, new Vector2(600, 300));
            // A moose hits an existing pMoose, which is the sender here; that pMoose must not get
            // its position locked.
            h.Run(() => new HeadSteal(800, 0, 8).Receive(new Message((int)Msgs.collWithMoose, Clone(ObjectArt.moose, new Vector2(600, 340)), pMoose)));
            Assert.False(pMoose.lockPosition);
        }
    }
}
