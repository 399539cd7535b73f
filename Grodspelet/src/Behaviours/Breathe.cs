/*
 * Makes a sprite breathe out health or poison bubbles at intervals tied to its health, and turns
 * extra scale back into health. Receive either banks healing from health bubbles or grows the
 * sender's Scale. Update applies the banked healing, breathes when the timer allows, shrinks scale
 * above originalScale while adding health, and tints the sprite by how swollen it is.
 */
using System;
using Microsoft.Xna.Framework;
using MessageMachine;
using Microsoft.Xna.Framework.Graphics;
using Grodspelet.World;
using Grodspelet.Creatures;
using EasyConfig;

namespace Grodspelet.Behaviours
{
  public class Breathe : IBehaviour, ISubscriber, World.IAttribute
    {
        private const int absorbAmount = 35;
        private const float absorbSpeed = 0.00015f;

        /// <summary>
        /// Time since the last bubble; BreatheBubble resets it.
        /// </summary>
        private int timer;
        private int freq;
        private int freqMin;
        private int dangerousHealthLevel;

        /// <summary>
        /// Healing banked by Receive, applied and cleared on the next Update.
        /// </summary>
        private int healthIncrease;
        public bool active;

        private float originalScale;

        private MovableSprite owner;


        /// <summary>
        /// Only this constructor runs Init; after the parameterless one and Setup, Init must still
        /// be called.
        /// </summary>
        public Breathe(int breatheFreqMax, int breatheFreqMin, int dangerousHealthLevel, float origScale)
        {
            freq = breatheFreqMax;
            freqMin = breatheFreqMin;
            originalScale = origScale;
            this.dangerousHealthLevel = dangerousHealthLevel;
            Init();
        }
        public Breathe()
        { }
        public void Setup(SettingsGroup sg)
        {
            originalScale = sg.Settings["fScale"].GetValueAsFloat();
            freq = sg.Settings["Breathe_iFreq"].GetValueAsInt();
            freqMin = sg.Settings["Breathe_iFreqMin"].GetValueAsInt();
            dangerousHealthLevel = sg.Settings["Breathe_iDangerousHealthLevel"].GetValueAsInt();
        }
        public void Init()
        {
            timer = 0;
            healthIncrease = 0;
            active = true;
        }

        public void Update(int elapsedTime, MovableSprite s)
        {
            // Until Init sets active, Update does nothing.
            if (!active)
                return;
            if (owner == null)
                owner = s;
            if (healthIncrease != 0)
            {
                s.HealthIncrease(healthIncrease);
                healthIncrease = 0;
            }
            if (s.Health > 0)
            {
                timer += elapsedTime;

                // The interval scales with health fraction but never drops below freqMin; e.g.
                // freq 2000, health 50 of 100 gives 1000 ms, floored at freqMin. A still owner,
                // whose velocity has no direction, breathes the bubble out where it is.
                if (timer >= freqMin && timer >= freq * ((float)s.Health / s.HealthMax))
                    BreatheBubble(s.Velocity == Vector2.Zero ? s.Position : s.Position + Vector2.Normalize(s.Velocity) * 40, s.Health);
                // Each unit of time above originalScale adds absorbAmount health and removes
                // absorbSpeed scale: a 16 ms frame gives 560 health and 0.0024 scale, clamped so
                // Scale never ends below originalScale.
                if (s.Scale > originalScale)
                {
                    s.HealthIncrease(absorbAmount * elapsedTime);
                    s.Scale -= absorbSpeed * elapsedTime;
                    if (s.Scale < originalScale)
                        s.Scale = originalScale;
                }
                // t is 1 at originalScale and 0 at 1.3; e.g. originalScale 1.0 and Scale 1.15 give
                // 0.5. Multiplying White scales all four channels, alpha included.
                float t = (1.3f - s.Scale) / (1.3f - originalScale);
                s.Tint = Color.White * t;
            }
        }

        private void BreatheBubble(Vector2 position, int health)
        {
            timer = 0;
            // Below dangerousHealthLevel the bubble is poison, otherwise health; position travels
            // as extraInfo.
            if (health < dangerousHealthLevel)
                MessagePasser.Send(new Message((int)Msgs.breathePoison, position, this));
            else
                MessagePasser.Send(new Message((int)Msgs.breatheHealth, position, this));
        }

        public void Receive(Message msg)
        {
            switch ((Msgs)msg.msgType)
            {
                case Msgs.collWithHealthBubble:
                    // Frogs and low frogs bank the heal for the next Update; other senders swell
                    // instead.
                    if(((MovableSprite)msg.sender).Art == ObjectArt.frog || ((MovableSprite)msg.sender).Art == ObjectArt.lowFrog)
                    {
                        healthIncrease += ((Creatures.Bubble)msg.extraInfo).HealAmount;
                    }
                    else
                    {
                        // Absorb health bubble
                        int healAmount = ((Bubble)msg.extraInfo).HealAmount;
                        // E.g. HealAmount 2000 adds 0.01 scale, which Update turns back into
                        // health when the sender is the sprite this behaviour updates.
                        float f = (float)healAmount / 200000;
                        ((MovableSprite)msg.sender).Scale += f;
                    }
                    break;
            }
        }

        public IAttribute CloneDeep()
        {
            return new Breathe(freq, freqMin, dangerousHealthLevel, originalScale);
        }
    }
}
