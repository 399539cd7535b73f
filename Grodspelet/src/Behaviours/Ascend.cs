/*
 * Drives a sprite's rise out of the scene once it has healed. When its health reaches 80% of its
 * maximum and it is not grabbed, it sends the attack message and switches into an ascending state.
 * It then pushes upward on every update until it passes above Y = -80, where it asks for the boss
 * hurt sequence and its own deletion. Grabbing the sprite during the rise cancels the ascending
 * state.
 */
using Microsoft.Xna.Framework;

using MessageMachine;
using Grodspelet.Creatures;
using Grodspelet.World;
using Grodspelet.Targeting;
using Grodspelet.Hunts;
using Grodspelet.Deaths;
using Grodspelet.Baubles;

using ParallaxMachine;
using EasyConfig;

namespace Grodspelet.Behaviours
{
    public class Ascend : IBehaviour
    {
        bool checkHealth;
        bool ascend;
        private float vel;

        public Ascend(float vel)
        {
            this.vel = vel;

            Init();
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public Ascend() { }

        public void Setup(SettingsGroup sg)
        {
            vel = sg.Settings["Ascend_fVel"].GetValueAsFloat();
        }

        public void Init()
        {
            checkHealth = false;
            ascend = false;
        }

        public void Update(int elapsedTime, MovableSprite s)
        {
            // With HealthMax 1000 the trigger is Health >= 800; the ascend flag keeps the message
            // and the heal from repeating on later updates.
            if (s.Health >= s.HealthMax * 0.8f && !ascend && !s.isGrabbed)
            {
                MessagePasser.Send(new Message((int)MsgTypes.BossAttackJelly, null, s));
                s.HealthIncrease(125000); //To prevent bug
                ascend = true;
            }
            if (ascend)
            {
                if (s.isGrabbed) //Return normal
                {
                    ascend = false;
                    // Health is set relative to the maximum rather than restored. The upward push
                    // below still applies on this update because it sits in the same block.
                    s.Health = s.HealthMax - 20000;   
                }
                else if (s.CurrentAnimationType != AnimationType.Surface) //Make sure that the jelly is not at the middle of its animation
                    s.SetNextAnimType(AnimationType.Ascend);

                // The push is a fixed amount per call, not scaled by elapsedTime, so the rise
                // speed follows the update rate.
                s.Velocity = new Vector2(s.Velocity.X, s.Velocity.Y - vel);

                if (s.Position.Y < -80)
                {
                    MessagePasser.Send(new Message((int)MsgTypes.StartBossHurtAndOut, s, s));
                    MessagePasser.Send(new Message((int)MsgTypes.DeleteObject, s, s)); //Unbarred due to not being set to actually die
                }
            }
        }
        public void Receive(Message msg)
        {
            if (msg.msgType == (int)MsgTypes.MBossHurt)
                checkHealth = true;
        }

        public IAttribute CloneDeep()
        {
            return new Ascend(vel);
        }
    }
}
