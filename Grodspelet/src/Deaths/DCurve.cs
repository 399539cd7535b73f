/*
 * Moves a dying creature along a fixed drift until it is well below the screen, then reports the
 * death as complete. Update plays the Death animation, keeps the baubles updating and damps
 * horizontal velocity. It then adds curve per millisecond to the position. In boss mode, a
 * creature that has reached the boss floor stops there instead. StartDying, Init and Receive do
 * nothing.
 */
using System;
using Grodspelet.World;
using Grodspelet.Baubles;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Grodspelet.Creatures;
using Grodspelet.Targeting;
using Grodspelet.Behaviours;
using MessageMachine;

namespace Grodspelet.Deaths
{
    class DCurve : IDeath, ISubscriber
    {
        Vector2 curve;
        float maxVel = 5.0f;

        public DCurve(Vector2 curve)
        {
            this.curve = curve;
            Init();
        }

        public DCurve()
        {

        }

        #region IDeath Members

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            curve = HelperMachine.Converters.Vector2FromFloat2(sg.Settings["DCurve_f2Curve"].GetValueAsFloatArray());
        }

        public void Init()
        {

        }

        public void StartDying(Vector2 startPosition, Vector2 startVelocity)
        {
        }

        public void Update(int elapsedTime, MovableSprite s)
        {
            // On the boss floor the rest of the death is skipped, so no deathComplete is sent;
            // velocity is zeroed only while the boss is spawning.
            if (GameState.bossMode && s.Position.Y >= Grodspelet.ScreenBounds.Height - ObjectManager.boss.floorLevel)
            {
                if (ObjectManager.boss.isSpawningStuff)
                    s.Velocity = Vector2.Zero;

                return;
            }
            
            s.SetNextAnimType(AnimationType.Death);
            s.UpdateAnimation(elapsedTime);

            // Baubles are updated here so heads and other parts keep moving with the dying body.
            s.baubles.ForEach(b => b.Update(elapsedTime, s));

            // Vertical velocity is dropped, and horizontal velocity is clamped to plus or minus
            // maxVel.
            s.Velocity = new Vector2(MathHelper.Clamp(s.Velocity.X, -maxVel, maxVel), 0);

            if (s.Velocity.Length() > 0)
            {
                // DecVelocity is taken off once per frame, not per millisecond. For example, 5
                // with DecVelocity 2 goes to 3, then to 1, which is under 2 and snaps to 0.
                s.Velocity -= Vector2.Normalize(s.Velocity) * s.DecVelocity;
                if (s.Velocity.Length() < s.DecVelocity)
                    s.Velocity = Vector2.Zero;
            }

            s.Position += curve * elapsedTime;

            // The message carries the creature as its payload and is sent again on every later
            // frame the creature stays past that line.
            if (s.Position.Y > Grodspelet.ScreenBounds.Height + 200)
                MessagePasser.Send(new Message((int)Msgs.deathComplete, s, s));
        }

        #endregion

        #region IAttribute Members

        public World.IAttribute CloneDeep()
        {
            return new DCurve(curve);
        }

        #endregion
        #region ISubscriber Members

        public void Receive(Message msg)
        {

        }


        #endregion
    }
}
