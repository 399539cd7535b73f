/*
 * Times an invincibility effect and gives off red bubbles while it lasts. Other code turns it on
 * through Active. Update then counts the duration and the bubble interval in milliseconds and
 * switches itself off, and Receive ignores every message. Init must run before Update so that the
 * reused bubble message exists.
 */
using System;
using Grodspelet.Creatures;
using Microsoft.Xna.Framework;
using MessageMachine;
using Grodspelet.World;

namespace Grodspelet.Behaviours
{
    class Invincibility : IBehaviour, ISubscriber
    {
        int timer;
        int duration;
        int bubbleTimer;
        int bubbleFreq;
        /// <summary>
        /// Bubbles land within about 20 px of the creature on each axis.
        /// </summary>
        int maxBubbleDist = 20;

        Message msgBreatheBubbleRed;

        /// <summary>
        /// Nothing in this class sets Active to true.
        /// </summary>
        public bool Active { get; set; }

        public Invincibility(int duration, int bubbleFreq)
        {
            this.duration = duration;
            this.bubbleFreq = bubbleFreq;
            Init();
        }

        public Invincibility()
        {
        }

        #region IBehaviour Members

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            duration = sg.Settings["Invincibility_iDuration"].GetValueAsInt();
            bubbleFreq = sg.Settings["Invincibility_iBubbleFreq"].GetValueAsInt();
        }

        public void Init()
        {
            timer = bubbleTimer = 0;
            Active = false;

            msgBreatheBubbleRed = new Message((int)Msgs.breatheBubbleRed, Vector2.Zero, this);
        }


        public void Update(int elapsedTime, MovableSprite s)
        {
            if (Active)
            {
                timer += elapsedTime;
                bubbleTimer += elapsedTime;

                // The duration check comes before the bubble check, so no burst goes out on the
                // final frame. For example, duration 3000 and bubbleFreq 500 give bursts near 500,
                // 1000, 1500, 2000 and 2500 ms.
                if (timer >= duration)
                {
                    timer = 0;
                    bubbleTimer = 0;
                    Active = false;
                    return;
                }

                // Three bubbles come out every bubbleFreq milliseconds while the effect lasts.
                if (bubbleTimer >= bubbleFreq)
                {
                    // Resetting to zero drops any overshoot, so with long frames the bursts drift
                    // later than exact multiples of bubbleFreq.
                    bubbleTimer = 0;
                    for (int i = 0; i < 3; i++)
                    {
                        // The same message object is sent three times, with a new random position
                        // written into extraInfo before each send.
                        msgBreatheBubbleRed.extraInfo = s.Position + new Vector2(HelperMachine.Random.Rand.Next(-maxBubbleDist, maxBubbleDist), HelperMachine.Random.Rand.Next(-maxBubbleDist, maxBubbleDist));
                        MessagePasser.Send(msgBreatheBubbleRed);
                    }
                }
            }
        }

        #endregion

        #region ISubscriber Members

        public void Receive(Message msg)
        {
        }

        #endregion

        #region IAttribute Members

        public World.IAttribute CloneDeep()
        {
            // The copy starts inactive with zeroed timers.
            return new Invincibility(duration, bubbleFreq);
        }

        #endregion
    }
}
