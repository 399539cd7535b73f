/*
 * Applies a timed poison to a sprite. Activate stores the duration, per-tick damage and slowdown
 * and requests a shader change. While active, each Update counts the duration down, drags the
 * sprite's modVelocity against its current velocity and subtracts health. When the time runs out,
 * Deactivate clears the flag and requests a shader reset. Instances start inactive whichever
 * constructor is used.
 */
using Microsoft.Xna.Framework;

using Grodspelet.Creatures;
using Grodspelet.World;
using MessageMachine;
using Grodspelet.Baubles;

using ParallaxMachine;
using AnimationXMachine;
using EasyConfig;
using HelperMachine;
using Grodspelet.Deaths;
using Grodspelet.Hunts;
using Grodspelet.Targeting;

namespace Grodspelet.Behaviours
{
    public class Poisoned : IBehaviour
    {
        //attributes
        private int timeRemaining;
        private int potency;
        public float movementSlowdown { get; private set; }
        public bool Active { get; private set; }

        public Poisoned(int duration, int potency, float movementSlowdown, MovableSprite target)
        {
            this.timeRemaining = duration;
            this.potency = potency;
            this.movementSlowdown = movementSlowdown;
            Init();
        }

        public Poisoned(BubblePoison cause, MovableSprite target)
            : this(cause.Duration, cause.Potency, cause.MovementSlowdown, target) { }
        
        public void Setup(SettingsGroup sg)
        {
        }

        public void Init()
        {
            Active = false;
        }

        public void Update(int elapsedTime, MovableSprite s)
        {
            if (Active)
            {
                //deactivate self after full toxicity
                timeRemaining -= elapsedTime;
                // The expiring tick returns before slowing or damaging. With duration 1000 and 16
                // ms ticks, 62 ticks do damage and the 63rd (remaining -8) deactivates, so potency
                // 5 deals 310 in total.
                if (timeRemaining <= 0)
                {
                    Deactivate(s);
                    return;
                }

                //Update velocity
                s.modVelocity -= s.Velocity * movementSlowdown;

                //Decrease health
                s.HealthDecrease(potency);
            }
        }

        public void Activate(int duration, int potency, float movementSlowdown, MovableSprite target)
        {
            Active = true;
            this.timeRemaining = duration;
            this.potency = potency;
            this.movementSlowdown = movementSlowdown;

            if (target != null)
                MessagePasser.Send(new Message((int)MsgTypes.ChangeShader, null, this, target));
        }

        public void Activate(BubblePoison cause, MovableSprite target)
        {
            Activate(cause.Duration, cause.Potency, cause.MovementSlowdown, target);
        }

        public void Deactivate(MovableSprite s)
        {
            Active = false;
            MessagePasser.Send(new Message((int)MsgTypes.ResetShader, null, s));
        }

        public void Receive(Message msg)
        {
        }


        public IAttribute CloneDeep()
        {
            // The clone keeps the remaining time but is built inactive, so it needs Activate
            // before it has any effect.
            return new Poisoned(timeRemaining, potency, movementSlowdown, null);
        }
    }
}
