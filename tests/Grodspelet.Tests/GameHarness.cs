using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MessageMachine;
using Grodspelet.Screens;
using Grodspelet.World;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Grodspelet.Tests
{
    /// <summary>
    /// Starts the program's own Game class for a test, with the config, data and content it loads
    /// in a window under Xvfb, then drives the top screen with fixed 16 ms steps and sends key
    /// messages the way InputWin does.
    /// </summary>
    sealed class GameHarness
    {
        public static readonly string SaveHome = Path.Combine(Path.GetTempPath(), "grodspelet-tests-home");
        public static readonly string SaveFile = Path.Combine(SaveHome, "Documents", "My Games", "Example Studio", "They Breathe", "theybreathe.sav");

        /// <summary>
        /// One game window for the whole run: each test starts it again, as Run does, through its
        /// Initialize. A window and OpenGL context per test crash Mesa now and then.
        /// </summary>
        static Grodspelet game;
        public Grodspelet Game { get { return game; } }
        public GameScreen Screen { get { return (GameScreen)Screens.Peek(); } }
        Stack<IScreen> Screens { get { return (Stack<IScreen>)typeof(Grodspelet).GetField("screens", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Game); } }

        public GameHarness(bool keepSave = false)
        {
            RunOnGameThread(() =>
            {
                ResetMessages();
                // Every game of a test run starts from the static state a new process has.
                GameState.bossMode = false;
                typeof(GameState).GetProperty("BossIsDying").SetValue(null, false);
                GameState.frogsSavedTotal = GameState.frogsSavedThisWave = 0;
                // The save goes under the Documents folder, the Personal folder of .NET on Linux.
                Directory.CreateDirectory(Path.Combine(SaveHome, "Documents"));
                Environment.SetEnvironmentVariable("HOME", SaveHome);
                if (!keepSave && File.Exists(SaveFile))
                    File.Delete(SaveFile);
                if (game == null)
                {
                    game = new Grodspelet();
                    game.RunOneFrame();
                }
                else
                    typeof(Grodspelet).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(game, null);
            });
        }

        static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        static readonly Thread thread = StartThread();

        static Thread StartThread()
        {
            var t = new Thread(() => { foreach (var a in work.GetConsumingEnumerable()) a(); }) { IsBackground = true };
            t.Start();
            return t;
        }

        /// <summary>
        /// Runs on the one thread every game of the test run uses: OpenGL and MonoGame belong to
        /// the thread that made the first window, and xunit moves tests between threads.
        /// </summary>
        public void Run(Action action) { RunOnGameThread(action); }

        public static void RunOnGameThread(Action action)
        {
            if (Thread.CurrentThread == thread)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
                done.Wait();
            }
            if (error != null)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void ResetMessages()
        {
            foreach (string field in new[] { "genSubscribers", "subscribers", "subscribersPremium" })
                ((System.Collections.IDictionary)typeof(MessagePasser).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        }

        public void Step(int ms)
        {
            RunOnGameThread(() =>
            {
                for (int t = 0; t < ms; t += 16)
                    Screen.Update(16);
            });
        }

        public void StepUntil(Func<bool> done, int maxMs)
        {
            RunOnGameThread(() =>
            {
                for (int t = 0; t < maxMs && !done(); t += 16)
                    Screen.Update(16);
                if (!done())
                    throw new TimeoutException("not reached in " + maxMs + " ms of game time");
            });
        }

        public void Press(Msgs key)
        {
            Send(key, true);
            Send(key, false);
        }

        public void Send(Msgs type, object extraInfo)
        {
            Run(() => MessagePasser.Send(new Message((int)type, extraInfo, null)));
        }

        /// <summary>
        /// Confirms the brightness, waits out the intro and dives; play begins.
        /// </summary>
        public void Dive()
        {
            Step(1600);
            Press(Msgs.keySpace);
            Step(8000);
            Press(Msgs.keySpace);
            Step(3300);
        }

        /// <summary>
        /// Removes the current wave's enemies as their deaths do, with the removal message.
        /// </summary>
        public void ClearWave()
        {
            RunOnGameThread(() =>
            {
                foreach (var e in ObjectManager.currentWave.enemies.ToArray())
                    MessagePasser.Send(new Message((int)Msgs.die, e, e));
                Screen.Update(16);
            });
        }

        /// <summary>
        /// Dives and plays until the first wave of enemies has stopped the camera.
        /// </summary>
        public void ReachFirstWave()
        {
            Dive();
            StepUntil(() => ObjectManager.currentWave.enemies.Count > 0, 60000);
        }

        /// <summary>
        /// Plays and clears the waves until the boss has risen into place.
        /// </summary>
        public void ReachBoss()
        {
            Dive();
            StepUntil(() => { if (ObjectManager.currentWave.enemies.Count > 0 && !GameState.bossMode) ClearWave(); return ObjectManager.boss.isSpawningStuff; }, 300000);
        }

        /// <summary>
        /// Renders the screen as the game's Draw does and returns the frame's mean brightness.
        /// </summary>
        public float FrameBrightness()
        {
            float brightness = 0;
            RunOnGameThread(() =>
            {
                var device = Game.GraphicsDevice;
                Screen.Render(new SpriteBatch(device), device);
                var pixels = new Color[device.PresentationParameters.BackBufferWidth * device.PresentationParameters.BackBufferHeight];
                device.GetBackBufferData(pixels);
                brightness = (float)pixels.Average(c => c.R + c.G + c.B);
            });
            return brightness;
        }
    }

    /// <summary>
    /// Records the messages of some types, as any subscriber would get them.
    /// </summary>
    sealed class Recorder : ISubscriber
    {
        public readonly List<Message> Got = new List<Message>();

        public Recorder(params Msgs[] types)
        {
            foreach (var t in types)
                MessagePasser.Subscribe((int)t, this);
        }

        public void Receive(Message msg)
        {
            Got.Add(msg);
        }
    }
}
