/*
 * Checks the game's sound end to end by reading the raw WAV file that OpenAL's wave backend
 * writes, found through the settings file named by ALSOFT_CONF. Each test builds the shipped
 * AudioControl on a GameHarness and drives it with MessagePasser messages. It records the file's
 * length as a start mark, sleeps while the backend appends samples, and then asks whether any
 * nonzero byte came after that mark.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EasyConfig;
using MessageMachine;
using Xunit;
using Grodspelet.Controllers;
using Grodspelet.World;

namespace Grodspelet.Tests
{
    /// <summary>
    /// Listens to the WAV file that stubs/alsoft.conf, named by ALSOFT_CONF, has OpenAL write.
    /// </summary>
    public class SoundTests
    {
        static string WavPath
        {
            get
            {
                string conf = Environment.GetEnvironmentVariable("ALSOFT_CONF");
                Assert.False(string.IsNullOrEmpty(conf), "ALSOFT_CONF names the wave backend's settings");
                // Takes the first line beginning "file=" and drops those five characters to get
                // the path; First throws if no such line exists.
                return File.ReadAllLines(conf).First(l => l.StartsWith("file=")).Substring(5);
            }
        }

        static long WavLength { get { return new FileInfo(WavPath).Length; } }

        static bool SoundSince(long start)
        {
            // FileShare.ReadWrite lets the test open the file while the audio backend still holds
            // it for writing.
            using (var wav = new FileStream(WavPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                wav.Seek(start, SeekOrigin.Begin);
                // Reads from the mark to the current end; if nothing was appended, the array is
                // empty and Any reports silence.
                var bytes = new byte[wav.Length - start];
                wav.ReadExactly(bytes);
                return bytes.Any(b => b != 0);
            }
        }

        /// <summary>
        /// The game's sound, built as Grodspelet.Initialize builds it, alone on the message passer.
        /// </summary>
        static AudioControl ShippedSound(float? volume = null)
        {
            // Clears earlier subscribers so that only the AudioControl built here reacts to the
            // messages the test sends.
            GameHarness.ResetMessages();
            var audio = new ConfigFile("Content/Config.cfg").SettingGroups["Audio"];
            // A null volume falls back to fVolume from the Audio group, so the same builder serves
            // both the muted and the configured cases.
            return new AudioControl("GrodspeletContent_WinSound\\" + audio.Settings["sWinSettings"].GetValueAsString(),
                "GrodspeletContent_WinSound\\" + audio.Settings["sWinWaveFile"].GetValueAsString(),
                "GrodspeletContent_WinSound\\" + audio.Settings["sWinSoundFile"].GetValueAsString(),
                new LevelReader().ReadSounds("Content/" + audio.Settings["sSounds"].GetValueAsString()),
                volume ?? audio.Settings["fVolume"].GetValueAsFloat());
        }

        [Fact]
        public void AMessageMappedInTheSoundsFilePlaysItsCueAtTheGivenVolume()
        {
            var h = new GameHarness();
            // A volume of zero silences the cue from the start; the configured one plays it.
            foreach (float? volume in new float?[] { 0, null })
            {
                AudioControl sound = null;
                h.Run(() => sound = ShippedSound(volume));
                Thread.Sleep(2500);
                long start = WavLength;
                Thread.Sleep(300);
                // Before any message is sent, the control must add nothing audible.
                Assert.False(SoundSince(start));
                start = WavLength;
                h.Run(() =>
                {
                    MessagePasser.Send(new Message((int)Msgs.startGame));
                    sound.Update();
                });
                Thread.Sleep(300);
                // With volume 0 the startGame cue must stay silent; with the configured volume it
                // must be heard.
                Assert.Equal(volume == null, SoundSince(start));
            }
        }

        [Fact]
        public void FinishedCuesAreLetGoWhenTheNextOnePlays()
        {
            var h = new GameHarness();
            AudioControl sound = null;
            h.Run(() => sound = ShippedSound());
            for (int i = 0; i < 3; i++)
            {
                h.Run(() => MessagePasser.Send(new Message((int)Msgs.playSound, "Dive", null)));
                // Each Update follows a 1500 ms wait after its playSound message.
                Thread.Sleep(1500);
                h.Run(() => sound.Update());
            }
            // Reaches the private soundControl field and its private cues list; the test passes
            // only if the list holds a single entry after three plays.
            var control = typeof(AudioControl).GetField("soundControl", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound);
            Assert.Single((System.Collections.IList)control.GetType().GetField("cues", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(control));
        }

        [Fact]
        public void PausingSilencesWhatPlaysAndResumingPlaysItOn()
        {
            var h = new GameHarness();
            AudioControl sound = null;
            h.Run(() => sound = ShippedSound());
            Thread.Sleep(2500);
            h.Run(() => MessagePasser.Send(new Message((int)Msgs.PlaySong, "Background", null)));
            Thread.Sleep(300);
            h.Run(() => MessagePasser.Send(new Message((int)Msgs.pauseMusic)));
            Thread.Sleep(300);
            long start = WavLength;
            Thread.Sleep(300);
            // Once pauseMusic has been handled, the 300 ms window must contain only zero bytes.
            Assert.False(SoundSince(start));
            h.Run(() => MessagePasser.Send(new Message((int)Msgs.continueMusic)));
            Thread.Sleep(100);
            start = WavLength;
            Thread.Sleep(300);
            // After continueMusic, the song must add nonzero samples again.
            Assert.True(SoundSince(start));
        }
    }
}
