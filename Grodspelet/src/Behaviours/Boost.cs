/*
 * Adds a timed speed burst to a sprite's modVelocity. Receive records whether boost is held and
 * whether whirlpool messages have disabled it. Update, run each frame, starts a burst once the
 * cooldown timer reaches freq, accelerates it toward max while boost stays held, then slows it to
 * zero. AddForce and SetForce push through the same states. Init must run before Update, since
 * only Init creates the sound variable and message that Update uses.
 */
using System;
using Microsoft.Xna.Framework;
using Grodspelet.Creatures;
using MessageMachine;
using Grodspelet.World;
using Microsoft.Xna.Framework.Graphics;
using SoundMachine;
using EasyConfig;

namespace Grodspelet.Behaviours
{
    public class Boost : IBehaviour, ISubscriber, IAttribute
    {
        /// <summary>
        /// The rates apply per unit of elapsedTime; reaching max switches to deceleration.
        /// </summary>
        public float acc { get; private set; }
        public float dec { get; private set; }
        public float max { get; private set; }
        /// <summary>
        /// Cooldown: a burst can start only once timer has counted up to freq.
        /// </summary>
        public int freq { get; private set; }

        /// <summary>
        /// The boost's own velocity, added to the owner's modVelocity on each Update that does not
        /// return early.
        /// </summary>
        public Vector2 vel;
        public int timer { get; private set; }
        public bool triesBoosting { get; private set; }

        public enum Status { nothing, accing, deccing };
        private bool canBoost;
        public Status status;

        private VariableSetter timerSoundVar;
        private Message msgTimerSound;
        private Message msgBoosting;

        public Boost(float acc, float dec, float max, int freq)
        {
            this.acc = acc;
            this.dec = dec;
            this.max = max;
            this.freq = freq;
            Init();
        }

        public Boost()
        { }

        public void Setup(SettingsGroup sg)
        {
            acc = sg.Settings["Boost_fAcc"].GetValueAsFloat();
            dec = sg.Settings["Boost_fDec"].GetValueAsFloat();
            max = sg.Settings["Boost_iMax"].GetValueAsInt();
            freq = sg.Settings["Boost_iFreq"].GetValueAsInt();
        }

        public void Init()
        {
            timer = freq;
            triesBoosting = false;
            canBoost = true;
            vel = Vector2.Zero;
            MessagePasser.Subscribe((int)Msgs.pressBoost, this);
            timerSoundVar = new VariableSetter("BoostTimer", 0);
            msgTimerSound = new Message((int)SoundMsgs.remapSound, timerSoundVar, this);
            msgBoosting = new Message((int)Msgs.boosted, "", this);
        }

        public void Update(int elapsedTime, MovableSprite s)
        {
            // After startWhirlpoolSuck, or while CamPosition.Y is at or below zero, nothing is
            // added to modVelocity.
            if (!canBoost)
                return;
            if (GameState.CamPosition.Y <= 0)
                return;
            // Counts time since the last burst and is sent every frame as a remapSound message;
            // starting a burst resets it.
            timerSoundVar.value += elapsedTime;
            MessagePasser.Send(new Message((int)SoundMsgs.remapSound, timerSoundVar, this));
            if (timer < freq)
                timer += elapsedTime;
            else
            {
                if (triesBoosting && s.Health > 0)
                {
                    timer = 0;
                    status = Status.accing;
                    timerSoundVar.value = 0;
                    // The burst starts along the owner's last movement direction, with length acc.
                    vel = acc * Vector2.Normalize(s.lastVel);
                    MessagePasser.Send(new Message((int)Msgs.startBoost, s.Position.ToString(), s));
                }
            }
            // Releasing boost mid-acceleration also decelerates; e.g. dec 0.005 at 16 ms removes
            // 0.08 per frame, and a length at or under that step snaps to zero rather than
            // reversing.
            if (status == Status.deccing || (status == Status.accing && !triesBoosting))
            {
                vel -= dec * Vector2.Normalize(vel) * elapsedTime;
                if (vel.Length() <= dec * elapsedTime)
                {
                    vel = Vector2.Zero;
                    status = Status.nothing;
                }
                msgBoosting.extraInfo = s.Position.ToString();
                MessagePasser.Send(msgBoosting);    // Status: Slowing down
            }
            else if (status == Status.accing && vel.Length() != 0)
            {
                // E.g. acc 0.01, max 1, 16 ms frames: length 0.01, 0.17, 0.33 … 1.13 on the
                // seventh frame, which starts deceleration.
                vel += acc * Vector2.Normalize(vel) * elapsedTime;
                if (vel.Length() >= max)
                    status = Status.deccing;
                MessagePasser.Send(new Message((int)Msgs.boosted, s.Position.ToString(), s)); // Status: Speeding up
            }
            if (vel.Length() > 2 * max)
                vel = Vector2.Normalize(vel) * 2 * max;
            s.modVelocity += vel;
        }

        /// <summary>
        /// Setting accing means the force decays at once unless boost is held, when it grows toward
        /// max.
        /// </summary>
        public void AddForce(Vector2 force)
        {
            vel += force;
            status = Status.accing;
        }

        public void SetForce(Vector2 force)
        {
            vel = force;
            status = Status.accing;
        }


        public void Receive(Message msg)
        {
            switch ((Msgs)msg.msgType)
            {
                case Msgs.pressBoost:
                    triesBoosting = (bool)msg.extraInfo;
                    break;
                case Msgs.startWhirlpoolSuck:
                    triesBoosting = false;
                    // Clearing triesBoosting stops a held press from firing once boosting is
                    // allowed again.
                    canBoost = false;
                    break;
                case Msgs.endWhirlpoolSuck:
                    canBoost = true;
                    vel = new Vector2(0, 0.0001f); // Nudge the player downwards.
                    break;
            }
        }

        public IAttribute CloneDeep()
        {
            // The constructor runs Init, so the clone has its own subscription, full cooldown and
            // zero velocity; status is not copied.
            return new Boost(acc, dec, max, freq);
        }
    }
}
