/*
 * Turns game messages into sound names and plays them through a SoundControl built from the three
 * bank files. The constructor subscribes this object to each message type that is a key of the
 * sound table. Receive picks the name for the sending sprite's kind, or the na entry if that kind
 * has none, and queues it. Update hands the queue to SoundControl before updating it. A
 * setVolumeLevel message changes the global volume instead of queuing anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using MessageMachine;
using SoundMachine;
using Grodspelet.Creatures;

namespace Grodspelet.Controllers
{
    public class AudioControl : ISubscriber
    {
        private SoundControl soundControl;
        private Queue<string> queuedSounds;
        /// <summary>
        /// Keyed first by message type, then by the sender's kind. The constructor stores the
        /// caller's dictionary reference, so both share one table.
        /// </summary>
        private Dictionary<Msgs, Dictionary<ObjectArt, string>> sounds;

        /// <summary>
        /// Subscribes with premium priority to every message that has a sound in soundDict, and to
        /// the volume message, and sets the global volume.
        /// </summary>
        public AudioControl(string settingsFile, string waveBankFile, string soundBankFile, Dictionary<Msgs, Dictionary<ObjectArt, string>> soundDict, float volume)
        {
            soundControl = new SoundControl(
            settingsFile,
            waveBankFile,
            soundBankFile,
            (int)Msgs.playSound,
            (int)Msgs.stopSound,
            (int)Msgs.pauseSounds,
            (int)Msgs.resumeSounds,
            (int)Msgs.stopAllSounds,
            (int)Msgs.changeSoundEventParameters
            );
            soundControl.SetGlobalVolume(volume);
            queuedSounds = new Queue<string>();

            sounds = soundDict;

            foreach (Msgs msg in sounds.Keys)
            {
                // Premium subscriptions are made for sound messages only; the volume message below
                // uses a plain Subscribe.
                MessagePasser.SubscribePremium((int)msg, this);
            }
            MessagePasser.Subscribe((int)Msgs.setVolumeLevel, this);
        }

        /// <summary>
        /// A message type gets its subscription the first time it gains an entry, so Receive always
        /// finds its key. A second name for the same message and kind replaces the first.
        /// </summary>
        private void AddSound(string soundName, Msgs msg, ObjectArt art)
        {
            if (!sounds.ContainsKey(msg))
            {
                sounds.Add(msg, new Dictionary<ObjectArt, string>());
                MessagePasser.SubscribePremium((int)msg, this);
            }

            if (!sounds[msg].ContainsKey(art))
                sounds[msg].Add(art, soundName);
            else
                sounds[msg][art] = soundName;
        }

        private void Play(string name)
        {
            MessagePasser.Send(new Message((int)Msgs.playSound, name, this));
        }

        public void Update()
        {
            soundControl.PlaySound(queuedSounds);
            soundControl.Update();
        }
        public void Receive(Message msg)
        {
            if (msg.msgType == (int)Msgs.setVolumeLevel)
            {
                soundControl.SetGlobalVolume((float)msg.extraInfo);
                return;
            }

            // The subscriptions made in this class come from keys of sounds, so the sounds[msgt]
            // lookups below find an entry.
            Msgs msgt = (Msgs)msg.msgType;

            // Senders that are not sprites use the na entry.
            ObjectArt art = msg.sender is Sprite ? ((Sprite)msg.sender).Art : ObjectArt.na;

            // A sound for the sender's kind wins over the na fallback, and each sound is queued at
            // most once per update.
            if (sounds[msgt].ContainsKey(art))
            {
                if (!queuedSounds.Contains(sounds[msgt][art]))
                    queuedSounds.Enqueue(sounds[msgt][art]);
            }
            else if (sounds[msgt].ContainsKey(ObjectArt.na) && !queuedSounds.Contains(sounds[msgt][ObjectArt.na]))
                queuedSounds.Enqueue(sounds[msgt][ObjectArt.na]);
        }
    }
}
