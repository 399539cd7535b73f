/*
 * Plays the game end to end through GameHarness. Each test builds a new harness, steps the top
 * screen in 16 ms frames, injects key messages and watches the outcome through Recorder
 * subscriptions, ObjectManager's statics and GameState. All tests share one window and one thread,
 * so the harness constructor's reset of subscriptions and static state is what keeps one test from
 * seeing another's. Dive, ReachFirstWave and ReachBoss drive play to a stage, and StealAHead
 * stages a head steal on the boss.
 */
using System.IO;
using System.Reflection;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using MessageMachine;
using Xunit;
using Grodspelet.Baubles;
using Grodspelet.Creatures;
using Grodspelet.World;

namespace Grodspelet.Tests
{
    /// <summary>
    /// The game's jobs, played through the program's own classes as Grodspelet joins them.
    /// </summary>
    public class PlayTests
    {
        [Fact]
        public void BrightnessKeysChangeTheScreenAndSpacePlaysTheTheme()
        {
            var h = new GameHarness();
            // Recorders are made after the harness, because its constructor clears every
            // subscription list. PlaySong is playSound (100), so this also counts boss music and
            // wave cues.
            var songs = new Recorder(Msgs.PlaySong);
            // This is the same 1600 ms that Dive waits before its first space.
            h.Step(1600);
            float neutral = h.FrameBrightness();
            // Seven presses right and then fourteen left end seven steps below the start.
            // Brightness is the mean of R+G+B per pixel, from 0 to 765, so the thresholds are +20
            // and -10 on that scale.
            for (int i = 0; i < 7; i++)
                h.Press(Msgs.keyRight);
            Assert.True(h.FrameBrightness() > neutral + 20);
            for (int i = 0; i < 14; i++)
                h.Press(Msgs.keyLeft);
            Assert.True(h.FrameBrightness() < neutral - 10);
            // keySpace is pressBoost, 133. Single demands exactly one PlaySong by now, carrying
            // themeSong.
            h.Press(Msgs.keySpace);
            Assert.Equal("themeSong", songs.Got.Single().extraInfo);
        }

        [Fact]
        public void SpaceOnTheTitleDivesThenTheArrowsSwimAndTheCameraDescends()
        {
            var h = new GameHarness();
            // Dive presses space twice, yet Single requires startGame to arrive just once.
            var start = new Recorder(Msgs.startGame);
            h.Dive();
            Assert.Single(start.Got);
            float x = ObjectManager.player.Position.X, cam = GameState.CamPosition.Y;
            // The key is held for Step(500), which runs 32 frames, 512 ms, since the loop rounds
            // up to whole 16 ms frames.
            h.Send(Msgs.keyRight, true);
            h.Step(500);
            h.Send(Msgs.keyRight, false);
            Assert.True(ObjectManager.player.Position.X > x + 50);
            Assert.True(GameState.CamPosition.Y > cam);
        }

        [Fact]
        public void CueWavesPlayTheirSoundsAsTheCameraPassesThem()
        {
            var h = new GameHarness();
            h.Dive();
            // The recorder is made after Dive, so only cues from the descent to depth 1000 count,
            // and any other playSound in that span would break the exact list.
            var cues = new Recorder(Msgs.clipWave);
            h.StepUntil(() => GameState.CamPosition.Y >= 1000, 30000);
            Assert.Equal(new[] { "Drips", "Whale", "Deep" }, cues.Got.Select(m => m.extraInfo));
        }

        [Fact]
        public void SpaceInPlayBoostsThePlayer()
        {
            var h = new GameHarness();
            h.Dive();
            h.Send(Msgs.keySpace, true);
            // 100 ms runs 7 frames, with t at 0, 16, and so on up to 96, so 112 ms of game time
            // pass.
            h.Step(100);
            // The checks run while space is still held; no release is sent.
            Assert.Equal(AnimationType.Boost, ObjectManager.player.CurrentAnimationType);
            Assert.True(ObjectManager.player.boost.vel.Length() > 0);
        }

        [Fact]
        public void HealthBubblesRiseAtIntervalsUpToTheConfiguredMaximum()
        {
            var h = new GameHarness();
            var bubbles = new Recorder(Msgs.spawnBubble);
            // 60000 ms is exactly 3750 frames, with no Dive made.
            h.Step(60000);
            // 1200 to 2600 ms apart: 60 s hold about 31, never the 50 of a fixed 1200.
            Assert.InRange(bubbles.Got.Count, 23, 44);
        }

        [Fact]
        public void AWaveStopsTheCameraUntilItsLastEnemyIsGone()
        {
            var h = new GameHarness();
            h.ReachFirstWave();
            // ClearWave sends die (104) with each enemy as both extraInfo and sender, then runs
            // one frame.
            float stopped = GameState.CamPosition.Y;
            h.Step(1500);
            Assert.Equal(stopped, GameState.CamPosition.Y);
            h.ClearWave();
            h.Step(500);
            Assert.True(GameState.CamPosition.Y > stopped);
        }

        [Fact]
        public void HealthBubblesHurtAMooseUntilItDies()
        {
            var h = new GameHarness();
            h.ReachFirstWave();
            // Single throws unless the first wave holds exactly one enemy.
            var moose = ObjectManager.currentWave.enemies.Single();
            moose.Position = new Vector2(300, 400);
            h.Send(Msgs.spawnHealthBubble, moose.Position);
            h.Step(32);
            // Two frames after the first bubble, the moose must have lost exactly 20000. The
            // second bubble must then finish it within 1000 ms, or StepUntil throws
            // TimeoutException.
            Assert.Equal(moose.HealthMax - 20000, moose.Health);
            h.Send(Msgs.spawnHealthBubble, moose.Position);
            h.StepUntil(() => !moose.Alive, 1000);
        }

        [Fact]
        public void AJellyDyingDuringTheWaveUpdateDropsItsLegsIntoTheWave()
        {
            var h = new GameHarness();
            h.Dive();
            var jelly = (Enemy)ObjectManager.spriteDict[ObjectArt.jelly].sprite.CloneDeep();
            jelly.Position = new Vector2(400, 400);
            // With health 0 before its first update, and added straight to the wave's list, the
            // jelly dies inside the wave's update; 32 ms is two frames.
            jelly.Health = 0;
            ObjectManager.currentWave.enemies.Add(jelly);
            h.Step(32);
            Assert.False(jelly.Alive);
            // Four legs must be in the list after those frames, so legs dropped during the loop
            // over enemies still have to be added.
            Assert.Equal(4, ObjectManager.currentWave.enemies.Count(e => e.Art == ObjectArt.jellyLeg));
        }

        [Fact]
        public void AMooseHittingThePlayerHurtsAndRumblesPadOne()
        {
            var h = new GameHarness();
            h.Dive();
            var player = ObjectManager.player;
            var moose = (Enemy)ObjectManager.spriteDict[ObjectArt.moose].sprite.CloneDeep();
            // The moose is placed 10 px to the player's right, and Collide is called directly
            // rather than through a frame.
            moose.Position = player.Position + new Vector2(10, 0);
            int health = player.Health;
            h.Run(() => player.Collide(moose));
            Assert.Equal(health - moose.Damage, player.Health);
            // Single: the hit leaves exactly one rumble entry, and it is enabled.
            Assert.True(player.rumbles.Single().enableRumble);
        }

        [Fact]
        public void AHitOffTheScreensEdgePushesThePlayerTowardTheCentre()
        {
            var h = new GameHarness();
            h.Dive();
            var player = ObjectManager.player;
            // x = -30 is past the left edge. The moose sits 20 px above, yet the push must be
            // rightward only, with X above 0 and Y zero to three decimal places.
            player.Position = new Vector2(-30, Grodspelet.ScreenBounds.Height / 2);
            var moose = (Enemy)ObjectManager.spriteDict[ObjectArt.moose].sprite.CloneDeep();
            moose.Position = player.Position + new Vector2(0, -20);
            h.Run(() => player.Collide(moose));
            Assert.True(player.boost.vel.X > 0);
            Assert.Equal(0f, player.boost.vel.Y, 3);
        }

        [Fact]
        public void ThePlayerSendsNoEmptyMessages()
        {
            var h = new GameHarness();
            h.Dive();
            // ANY is 0, so any message sent with type 0 during 500 ms of play lands here.
            var empty = new Recorder(Msgs.ANY);
            h.Step(500);
            Assert.Empty(empty.Got);
        }

        [Fact]
        public void EscapePausesPlayAndMusicAndEscapeResumesThem()
        {
            var h = new GameHarness();
            h.Dive();
            // pauseMusic and continueMusic are pauseSounds (101) and resumeSounds (102); the final
            // check wants one of each, in that order.
            var music = new Recorder(Msgs.pauseMusic, Msgs.continueMusic);
            // Press sends the key down (true) and then up (false) as two separate sends.
            h.Press(Msgs.keyEscape);
            float cam = GameState.CamPosition.Y;
            h.Step(1000);
            Assert.Equal(cam, GameState.CamPosition.Y);
            h.Press(Msgs.keyEscape);
            h.Step(500);
            Assert.True(GameState.CamPosition.Y > cam);
            Assert.Equal(new[] { (int)Msgs.pauseMusic, (int)Msgs.continueMusic }, music.Got.Select(m => m.msgType));
        }

        [Fact]
        public void RestartInThePauseFadesAndRebuildsTheWave()
        {
            var h = new GameHarness();
            h.ReachFirstWave();
            var first = ObjectManager.currentWave.enemies.Single();
            var player = ObjectManager.player;
            player.Health = 1000;
            // stopBossMusic is stopSound, 54. The restart key must send it exactly once, naming
            // BossMusic.
            var stop = new Recorder(Msgs.stopBossMusic);
            h.Press(Msgs.keyEscape);
            h.Press(Msgs.keyRestart);
            Assert.Equal("BossMusic", stop.Got.Single().extraInfo);
            h.StepUntil(() => player.Health == player.HealthMax, 5000);
            // The rebuilt wave still holds one enemy, but a different object from the one first
            // seen.
            Assert.NotSame(first, ObjectManager.currentWave.enemies.Single());
        }

        [Fact]
        public void AMooseDrowningThePlayerRestartsTheWave()
        {
            var h = new GameHarness();
            h.ReachFirstWave();
            var player = ObjectManager.player;
            // The boss's message that stops the health bubbles: none comes to free the player.
            h.Run(() => MessagePasser.Send(new Message((int)Msgs.reachedBottom)));
            ObjectManager.currentWave.enemies.Single().Position = player.Position;
            // restartWave is also setHydroState (80), so any message under either name lands here
            // and has its extraInfo cast to bool.
            var restart = new Recorder(Msgs.restartWave);
            var converted = new Recorder(Msgs.converted);
            // The player must die within 60 s of game time, and a restart carrying true must
            // follow within 10 s.
            h.StepUntil(() => !player.Alive, 60000);
            h.StepUntil(() => restart.Got.Any(m => (bool)m.extraInfo), 10000);
            Assert.True(player.Alive);
            // The revived player must be within 100 of full health, with converted received
            // exactly once.
            Assert.InRange(player.Health, player.HealthMax - 100, player.HealthMax);
            Assert.Single(converted.Got);
        }

        [Fact]
        public void AStillPlayerBreathesItsBubblesOutWhereItFloats()
        {
            var h = new GameHarness();
            h.Dive();
            // breatheHealth is breatheBubble (113), and each message's extraInfo must unbox as a
            // Vector2.
            var breaths = new Recorder(Msgs.breatheHealth);
            h.StepUntil(() => breaths.Got.Count >= 2, 8000);
            // No key is held; the velocity must be exactly zero, and each breath's X must not be
            // NaN.
            Assert.Equal(Vector2.Zero, ObjectManager.player.Velocity);
            Assert.All(breaths.Got, m => Assert.False(float.IsNaN(((Vector2)m.extraInfo).X)));
        }

        [Fact]
        public void UpOnTheTitleCannotChooseResumeWithoutASave()
        {
            // Without keepSave, the constructor deleted any save, so there is nothing to resume.
            var h = new GameHarness();
            h.Step(1600);
            h.Press(Msgs.keySpace);
            h.Step(8000);
            h.Press(Msgs.keyUp);
            // Up is tried both as a key press and as a stick value of 1, and neither may set
            // loadGame.
            h.Send(Msgs.leftStickY, 1f);
            Assert.False(h.Screen.loadGame);
            h.Press(Msgs.keySpace);
            h.Step(4000);
            // A positive camera depth after 4000 ms shows that space still dived into a new game.
            Assert.True(GameState.CamPosition.Y > 0);
        }

        [Fact]
        public void PassingWavesSavesTheDepthAndTheNextStartResumesThere()
        {
            var h = new GameHarness();
            h.Dive();
            // On every check, any enemies in the current wave are cleared, so the camera keeps
            // descending to 1900 within 200000 ms.
            h.StepUntil(() =>
            {
                if (ObjectManager.currentWave.enemies.Count > 0)
                    h.ClearWave();
                return GameState.CamPosition.Y >= 1900;
            }, 200000);
            // keepSave leaves the save on disk. The new harness clears subscriptions again and
            // reruns Initialize on the one shared game.
            var resumed = new GameHarness(keepSave: true);
            Assert.True(resumed.Screen.loadGame);
            resumed.Dive();
            // The resumed dive runs the camera ten times faster down to the wave it saved past.
            resumed.StepUntil(() => GameState.CamPosition.Y >= 1300, 4000);
        }

        [Fact]
        public void TheBossRisesIntoViewAndAJellyStealsOneOfItsHeads()
        {
            var h = new GameHarness();
            // ReachBoss clears waves until the boss is spawning, allowing at most 300000 ms of
            // game time.
            h.ReachBoss();
            var boss = ObjectManager.boss;
            // The boss's Y must lie within the screen's height.
            Assert.InRange(boss.Position.Y, 0, Grodspelet.ScreenBounds.Height);
            float cam = GameState.CamPosition.Y;
            h.Step(500);
            // The camera must stay put for 500 ms while the boss is present.
            Assert.Equal(cam, GameState.CamPosition.Y);
            StealAHead(h, boss, 4);
            // With four heads left and one stolen, three remain.
            Assert.Equal(3, boss.headCount);
        }

        [Fact]
        public void TheBossDyingRollsTheEndingAndCreditsAndSavesDepthZero()
        {
            var h = new GameHarness();
            h.ReachBoss();
            var songs = new Recorder(Msgs.PlaySong);
            var exit = new Recorder(Msgs.exitGame);
            // With a single head left, the steal must start the boss's death.
            StealAHead(h, ObjectManager.boss, 1);
            Assert.True(GameState.BossIsDying);
            h.StepUntil(() => GameState.ascentFinished, 120000);
            // 7100 ms rounds up to 444 frames, 7104 ms.
            h.Step(7100);
            // The brightness value is discarded; the call renders one frame.
            h.FrameBrightness();
            Assert.Contains(songs.Got, m => "CreditsMusic".Equals(m.extraInfo));
            h.Press(Msgs.keyEscape);
            // exitGame (134) must follow the escape within 600 ms.
            h.Step(600);
            Assert.NotEmpty(exit.Got);
            // The save is an XML-serialized int array, and its first entry must be 0 after the
            // ending.
            using (var save = File.OpenRead(GameHarness.SaveFile))
                Assert.Equal(0, ((int[])new XmlSerializer(typeof(int[])).Deserialize(save))[0]);
        }

        [Fact]
        public void TheBossRevivesNoMooseWhenNoneLiesDeadAndStill()
        {
            var h = new GameHarness();
            h.ReachBoss();
            var boss = ObjectManager.boss;
            h.Step(16);
            // Three heads remain, and below only the first moose of bossWave is kept.
            boss.headCount = 3;
            // One corpse is left: the two revivals of the next spawn find only one.
            boss.bossWave.RemoveAll(e => e.Art != ObjectArt.moose);
            // This keeps index 0 only; with no moose left, the count minus 1 is -1 and RemoveRange
            // throws.
            boss.bossWave.RemoveRange(1, boss.bossWave.Count - 1);
            // Stepped off the game's thread, so a spawn that never returns fails this test alone.
            var step = System.Threading.Tasks.Task.Run(() =>
            {
                for (int i = 0; i < 3; i++)
                {
                    h.Screen.Update(16);
                    // Jellies are taken out of bossWave after each frame.
                    boss.bossWave.RemoveAll(e => e.Art == ObjectArt.jelly);
                }
            });
            // The limit is five seconds of wall-clock time, not game time, and a spawn still
            // looping leaves the task running after the failure.
            Assert.True(step.Wait(5000));
        }

        [Fact]
        public void DisposingTheScreenReleasesItsTargetsAndSubscriptions()
        {
            var h = new GameHarness();
            var screen = h.Screen;
            // Both fields are read by reflection before Dispose; the subscriber dictionary maps a
            // message id to its list.
            var target = (Microsoft.Xna.Framework.Graphics.RenderTarget2D)typeof(Screens.GameScreen).GetField("screenTarget", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
            var subscribers = (System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<ISubscriber>>)typeof(MessagePasser).GetField("subscribers", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            h.Run(() => screen.Dispose());
            Assert.True(target.IsDisposed);
            // keyUp is 154. The indexer throws if no list for it exists, so that key must remain
            // after Dispose, just without the screen.
            Assert.DoesNotContain(screen, subscribers[(int)Msgs.keyUp]);
        }

        [Fact]
        public void LayerSpeedsAreReadAsWritten()
        {
            var h = new GameHarness();
            string path = Path.GetTempFileName();
            // Three lines of the backgrounds format: a path prefix, layer 1's speed as x,y, and
            // its image. The negative and fractional speeds must come back exactly.
            File.WriteAllText(path, "InitPath:Graphics/Background/\n1Speed:-0.3,0.25\n1Image:deep\n");
            var back = new System.Collections.Generic.List<ParallaxMachine.Layer>();
            h.Run(() => new LevelReader().ReadBackgrounds(path, out back, out var fore));
            Assert.Equal(-0.3f, back.Single().speed.X);
            Assert.Equal(0.25f, back.Single().speed.Y);
        }

        [Fact]
        public void F11TogglesFullscreenAndBack()
        {
            var h = new GameHarness();
            // KeyActions.Fullscreen is 16. The same message toggles, so sending it twice returns
            // to a window.
            h.Run(() => MessagePasser.Send(new Message((int)KeyActions.Fullscreen, true, null)));
            Assert.True(Grodspelet.graphics.IsFullScreen);
            // The 720-high view is centred, with ScreenBounds.Y above and below; a 1080 back
            // buffer gives Y = 180.
            Assert.Equal(Grodspelet.graphics.PreferredBackBufferHeight, 2 * Grodspelet.ScreenBounds.Y + 720);
            h.FrameBrightness();
            h.Run(() => MessagePasser.Send(new Message((int)KeyActions.Fullscreen, true, null)));
            Assert.False(Grodspelet.graphics.IsFullScreen);
            // Windowed again, the view is back at 1280 by 720 from the origin.
            Assert.Equal(new Rectangle(0, 0, 1280, 720), Grodspelet.ScreenBounds);
        }

        /// <summary>
        /// Waits for the jelly the boss sends up, leaves it the given number of heads and leads
        /// the jelly onto one of them.
        /// </summary>
        static void StealAHead(GameHarness h, Boss boss, int heads)
        {
            // Waits up to 10 s of game time for a live jelly, then takes the first visible head;
            // First throws if no head is visible.
            h.StepUntil(() => ObjectManager.currentWave.enemies.Any(e => e.Art == ObjectArt.jelly && e.Alive), 10000);
            var jelly = ObjectManager.currentWave.enemies.First(e => e.Art == ObjectArt.jelly && e.Alive);
            var head = boss.baubles.OfType<BBossFrog>().First(b => b.isVisible);
            boss.headCount = heads;
            // The jelly is placed on the head, at the boss position plus the head's offset, and
            // headCount must then drop below the given count within 3000 ms.
            jelly.Position = boss.Position + head.dislocation;
            h.StepUntil(() => boss.headCount < heads, 3000);
        }
    }
}
