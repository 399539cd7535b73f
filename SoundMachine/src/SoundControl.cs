/*
 * Turns subscribed message types into XACT audio actions. The constructor maps six caller-chosen
 * message ids to handlers and registers them with MessagePasser, and Receive dispatches each
 * incoming message through that map. Started cues are kept in a list so pause, resume and stop-all
 * can reach them, and finished cues are released lazily when the next sound plays. Volume and
 * variable calls go straight to the audio engine.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using MessageMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;

namespace SoundMachine
{
    /// <summary>
    /// Routes message-system messages to sound actions; the engine and banks exist only when the
    /// file-loading constructor is used.
    /// </summary>
    public class SoundControl : ISubscriber
    {
        /// <summary>
        /// Handler for each subscribed message id, filled once in the constructor and read by
        /// Receive.
        /// </summary>
        Dictionary<int, Action<Message>> actions;

        AudioEngine engine;
        WaveBank waves;
        SoundBank sounds;

        /// <summary>
        /// Cues started through PlaySound and not yet disposed; stopped cues stay here until the
        /// next PlaySound prunes them or StopSound removes them.
        /// </summary>
        List<Cue> cues;

        public SoundControl(string settingsFile, string waveBankFile, string soundBankFile,
                            int playSoundMsg, int stopSoundMsg, int pauseSoundsMsg, int resumeSoundsMsg, int stopAllMsg, int setVariableMsg)
            : this(playSoundMsg, stopSoundMsg, pauseSoundsMsg, resumeSoundsMsg, stopAllMsg, setVariableMsg)
        {
            // Each argument is a path without extension, and the matching XACT extension is
            // appended, so "audio/game" becomes "audio/game.xgs". The chained constructor has
            // already run, so the handler map and subscription exist before the engine loads.
            engine = new AudioEngine(settingsFile + ".xgs");
            waves = new WaveBank(engine, waveBankFile + ".xwb");
            sounds = new SoundBank(engine, soundBankFile + ".xsb");
        }

        public SoundControl(int playSoundMsg, int stopSoundMsg, int pauseSoundsMsg, int resumeSoundsMsg, int stopAllMsg, int setVariableMsg)
        {
            cues = new List<Cue>();

            // The collection initializer adds each id in turn, so two equal ids throw
            // ArgumentException. Pause, resume and stop-all reach every tracked cue, including
            // finished ones not yet pruned.
            actions = new Dictionary<int,Action<Message>>()
            {
                { playSoundMsg, (m) => { 
                                            // The message's extraInfo is read as the cue name
                                            // through ToString.
                                            PlaySound(m.extraInfo.ToString()); 
                                      }
                },
                { stopSoundMsg, (m) => { StopSound(m); } },
                { pauseSoundsMsg, (m) => { cues.ForEach(c => c.Pause()); } },
                { resumeSoundsMsg, (m) => { cues.ForEach(c => c.Resume()); } },
                { stopAllMsg, (m) => { cues.ForEach(c => c.Stop(AudioStopOptions.Immediate)); } },
                { setVariableMsg, (m) => { SetValue((VariableSetter)m.extraInfo); } }
            };

            // These are the same six ids used as keys above, so every delivered message has a
            // handler.
            MessagePasser.Subscribe(new int[] 
            {
                playSoundMsg, stopSoundMsg, pauseSoundsMsg, resumeSoundsMsg, stopAllMsg, setVariableMsg
            }, this);
        }

        public void Update()
        {
            engine.Update();
        }

        public void SetVolume(float volume)
        {
            // Unlike the volume setters below, this value is passed unclamped to the engine's
            // global variable named Volume.
            engine.SetGlobalVariable("Volume", volume);
        }

        public void SetGlobalVolume(float volume)
        {
            // Clamping keeps the volume within 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
            engine.GetCategory("Global").SetVolume(MathHelper.Clamp(volume, 0f, 1f));
        }

        public void SetCategoryVolume(string category, float volume)
        {
            engine.GetCategory(category).SetVolume(MathHelper.Clamp(volume, 0f, 1f));
        }

        /// <summary>
        /// Reached from the set-variable handler, which unboxes extraInfo; any other payload type
        /// throws InvalidCastException there.
        /// </summary>
        void SetValue(VariableSetter v)
        {
            engine.SetGlobalVariable(v.name, v.value);
        }

        public void PlaySound(string s)
        {
            Cue c = sounds.GetCue(s);

            if (c != null)
            {
                // Cues that have finished are disposed and dropped before the new one plays: cues
                // of one name share their sound, so once it plays they no longer read as stopped.
                cues.FindAll(old => old.IsStopped).ForEach(old => { old.Dispose(); cues.Remove(old); });
                c.Play();
                cues.Add(c);
            }
        }

        public void PlaySound(List<string> soundNames)
        {
            foreach(string s in soundNames)
            {
                PlaySound(s);
            }
        }

        public void PlaySound(Queue<string> soundNames)
        {
            // Dequeues until empty, so the caller's queue is consumed, whereas the list overload
            // leaves its list unchanged.
            while (soundNames.Count > 0)
            {
                PlaySound(soundNames.Dequeue());
            }
        }

        void StopSound(Message msg)
        {
            // Only the first tracked cue with a matching name is stopped; other cues of that name
            // keep playing.
            Cue toStop = cues.FirstOrDefault(c => c.Name == msg.extraInfo.ToString());

            if (toStop != null)
            {
                toStop.Stop(AudioStopOptions.Immediate);
                toStop.Dispose();
                cues.Remove(toStop);
            }
        }

        public void Receive(Message msg)
        {
            // The indexer throws KeyNotFoundException for a message type that was not registered
            // in the constructor.
            actions[msg.msgType](msg);
        }
    }
}
