/*
 * A hunting behaviour that steers an Enemy straight at its DesiredPosition each frame, keeping its
 * current speed and adding AccVelocity, and advances its animation. Nothing happens while the
 * enemy is grabbing. Setup reads the animation-speed factor from settings, and CloneDeep copies
 * only that factor.
 */
using System;
using Grodspelet.Creatures;
using Grodspelet.World;
using MessageMachine;
using Microsoft.Xna.Framework;
using EasyConfig;

namespace Grodspelet.Hunts
{
    class HFluent : IHunt, ISubscriber
    {
        float animSpeed;

        public HFluent(float animSpeed)
        {
            this.animSpeed = animSpeed;
            Init();
        }
        public HFluent()
        {

        }

        public void Setup(SettingsGroup sg)
        {
            animSpeed = sg.Settings["HFluent_fAnimSpeed"].GetValueAsFloat();
        }

        public void Init()
        {
        }

        public void Update(int elapsedTime, Enemy s)
        {
            if (s.isGrabbing)
            {
                return;
            }
            Vector2 diff = s.DesiredPosition - s.Position;

            // A zero offset leaves the previous velocity unchanged, which also avoids normalizing
            // a zero vector.
            if ((diff).Length() != 0)
            {
                diff.Normalize();
                // Speed grows by AccVelocity every frame along the new direction. For example, a
                // speed of 3 with AccVelocity 0.5 becomes 3.5.
                s.Velocity = s.Velocity.Length() * diff + diff * s.AccVelocity; //deterministic direction
            }

            if (s.CurrentAnimationType == AnimationType.Idle)
            {
                // The Idle animation runs faster at higher speed, but never slower than 5 ms per
                // update. For example, 16 ms × speed 2 × animSpeed 0.1 gives 3.2, which is raised
                // to 5.
                s.UpdateAnimation((int)MathHelper.Max(elapsedTime * s.Velocity.Length() * animSpeed, 5));
            }
            else
            {
                s.UpdateAnimation(elapsedTime);
            }
        }



        public void Receive(Message msg)
        {
        }


        public IAttribute CloneDeep()
        {
            return new HFluent(animSpeed);
        }
    }
}
