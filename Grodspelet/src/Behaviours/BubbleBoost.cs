/*
 * Gives a creature a two-phase reaction to touching a health bubble. First a stop phase freezes it
 * facing the player, then a boost phase holds its speed at a fixed magnitude. Receive starts the
 * stop phase, and Update counts it down and hands over to the boost. A nullifyBubbleBoost message
 * ends either phase at once. Init resets both timers and subscribes to that message; the
 * parameterless constructor skips it, so an instance built that way needs Init called.
 */
using System;
using Grodspelet.Creatures;
using Microsoft.Xna.Framework;
using MessageMachine;
using Grodspelet.World;

namespace Grodspelet.Behaviours
{
    public class BubbleBoost : IBehaviour, ISubscriber
    {
        /// <summary>
        /// Durations and timers are in milliseconds, and at most one of stopTimer and boostTimer is
        /// nonzero at a time.
        /// </summary>
        int stopTimer;
        int stopDuration;

        float boostAmount;
        int boostTimer;
        int boostDuration;

		public BubbleBoost(int stopDuration, float boostAmount, int boostDuration)
		{
            this.stopDuration = stopDuration;

            this.boostAmount = boostAmount;
            this.boostDuration = boostDuration;

            Init();
        }

		public BubbleBoost()
		{

		}
        #region IBehaviour Members

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            stopDuration = sg.Settings["BubbleBoost_iStopTime"].GetValueAsInt();
            boostAmount = sg.Settings["BubbleBoost_fBoostAmount"].GetValueAsFloat();
            boostDuration = sg.Settings["BubbleBoost_iBoostTime"].GetValueAsInt();
        }

		public void Init()
		{
            stopTimer = 0;

            boostTimer = 0;

            MessagePasser.Subscribe((int)Msgs.nullifyBubbleBoost, this);
		}

		public void Update(int elapsedTime, MovableSprite s)
		{
            if (stopTimer != 0)
            {
                s.SetNextAnimType(AnimationType.Boost);
                // Both velocity fields are zeroed every frame, so nothing moves the creature
                // during the stop.
                s.Velocity = Vector2.Zero;
                s.modVelocity = Vector2.Zero;
                stopTimer -= elapsedTime;

                // Turns the creature toward the player and mirrors it when the player is to its
                // left.
                s.Angle = s.FindAngle(new Vector2(ObjectManager.PlayerPosition.X - s.Position.X, ObjectManager.PlayerPosition.Y - s.Position.Y));

                if (s.Position.X - ObjectManager.PlayerPosition.X > 0)
                    s.Mirror = Microsoft.Xna.Framework.Graphics.SpriteEffects.FlipHorizontally;
                else
                    s.Mirror = Microsoft.Xna.Framework.Graphics.SpriteEffects.None;

                // Overshoot is dropped rather than carried over, so the boost always lasts the
                // full boostDuration; a stop that runs out exactly hands over too.
                if (stopTimer <= 0)
                {
                    stopTimer = 0;
                    boostTimer = boostDuration;
                }
            }
            else if (boostTimer != 0 && s.Velocity.Length() != 0)
            {
                // Keeps the direction but sets the speed to boostAmount every frame; for example,
                // a velocity of (3, 4) with boostAmount 10 becomes (6, 8).
                s.Velocity = Vector2.Normalize(s.Velocity) * boostAmount;

                boostTimer -= elapsedTime;
                if (boostTimer < 0)
                    boostTimer = 0;
            }
		}

		public void Receive(Message msg)
		{
            switch ((Msgs)msg.msgType)
            {
                case Msgs.collWithHealthBubble:
                    // A hit during either phase is ignored, so repeated bubbles don't restart or
                    // extend the effect.
                    if (stopTimer == 0 && boostTimer == 0)
                        stopTimer = stopDuration;
                    break;
                case Msgs.nullifyBubbleBoost:
                    stopTimer = boostTimer = 0;
                    break;
            }
		}

        #endregion

        #region IAttribute Members

		public World.IAttribute CloneDeep()
		{
            // The clone's constructor calls Init, so the clone has zeroed timers and its own
            // subscription.
            return new BubbleBoost(stopDuration, boostAmount, boostDuration);
		}

        #endregion
    }
}
