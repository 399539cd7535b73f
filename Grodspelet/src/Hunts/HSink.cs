/*
 * Moves an enemy on a velocity that starts with a random x and an upward y and gains accSpeed
 * times elapsed time in y each update. A modVelocity push replaces the velocity with its
 * direction, and the enemy is unregistered once CheckScreenBounds returns true.
 */
using System;
using Grodspelet.Creatures;
using Grodspelet.World;
using MessageMachine;
using Microsoft.Xna.Framework;

namespace Grodspelet.Hunts
{
    /// <summary>
    /// An unused hunt that driffts around aimlessly while sinking.
    /// </summary>
    class HSink : IHunt
    {
        Vector2 vel;
        float accSpeed = 1;
        bool isBumped = false;
        public HSink(float accSpeed)
        {
            this.accSpeed = accSpeed;
            Init();
        }

        public HSink() { }

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            accSpeed = sg.Settings["HSink_fSinkSpeed"].GetValueAsFloat();
        }

        public void Init()
        {
            // Next's upper bound is exclusive, so x is an integer from -6 to 5.
            vel = new Vector2(HelperMachine.Random.Rand.Next(-6, 6), -5);
        }

        public void Update(int elapsedTime, Enemy s)
        {
            vel += new Vector2(0, accSpeed) * elapsedTime;

            if (s.modVelocity.Length() > 0)
            {
                if (!isBumped)
                {
                    // The push is halved only on its first update; isBumped resets once
                    // modVelocity is zero.
                    s.modVelocity *= 0.5f;
                    isBumped = true;
                }
                // Normalize gives length 1, so a bumped enemy moves at unit speed until the push
                // ends.
                vel = Vector2.Normalize(s.modVelocity);
            }
            else
                isBumped = false;

            s.Velocity = vel;
            s.UpdateAnimation(elapsedTime);

            if (s.CheckScreenBounds())
                MessageMachine.MessagePasser.Send(new Message((int)Msgs.unregisterEnemy, s, s));
        }

        public Vector2 UpdateDesiredPosition(Vector2 pos)
        {
            return pos;
        }

        public void Receive(Message msg)
        {
        }

        public IAttribute CloneDeep()
        {
            return new HSink(accSpeed);
        }
    }
}
