/*
 * Moves an enemy toward its DesiredPosition in repeating bursts, with the phase held in accing.
 * While accelerating, it first counts delayTimer up to delayTime, then pushes toward the target
 * each update until speed reaches MaxVelocity. Braking then slows the enemy while velocityAid
 * nudges it toward the target, until speed is at or below minSpeed and the next burst begins.
 * Facing and animation are refreshed on every update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Grodspelet.Creatures;
using Grodspelet.World;
using MessageMachine;

namespace Grodspelet.Hunts
{
    /// <summary>
    /// Hunt that moves an enemy in bursts: wait delayTime, accelerate toward DesiredPosition until
    /// MaxVelocity, then brake until minSpeed.
    /// </summary>
    class HStepwise : IHunt, ISubscriber, IAttribute
    {
        private float minSpeed;
        private float velocityAid;
        private bool accing;
        private int delayTime;
        /// <summary>
        /// Milliseconds waited in the current burst; set back to 0 when MaxVelocity is reached, so
        /// each burst waits again.
        /// </summary>
        private int delayTimer;

        public HStepwise(float minSpeed, float velocityAid, int delayTime)
        {
            this.minSpeed = minSpeed;
            this.velocityAid = velocityAid;
            this.delayTime = delayTime;

            Init();
        }
        public HStepwise() { }

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            this.minSpeed = sg.Settings["HStepwise_fMinSpeed"].GetValueAsFloat();
            this.velocityAid = sg.Settings["HStepwise_fVelocityAid"].GetValueAsFloat();
            this.delayTime = sg.Settings["HStepwise_iDelayTime"].GetValueAsInt();
        }
        /// <summary>
        /// The parameterless constructor leaves accing false until this runs. Update then brakes,
        /// or switches straight to accelerating if the speed is zero.
        /// </summary>
        public void Init()
        {
            accing = true;
        }
        public void Update(int elapsedTime, Enemy s)
        {
            #region Mirroring
            // When still, the sprite faces the desired position instead of its last direction.
            if (s.Velocity.X < 0)
                s.Mirror = SpriteEffects.FlipHorizontally;
            else if (s.Velocity.X > 0)
                s.Mirror = SpriteEffects.None;
            else if (s.Position.X > s.DesiredPosition.X)
                s.Mirror = SpriteEffects.FlipHorizontally;
            else
                s.Mirror = SpriteEffects.None;
            #endregion

            if (accing)
            {
                // delayTimer is 0 only on the first update of a wait, so the paddle animation is
                // requested once per burst, and not while the enemy is grabbed.
                if (delayTimer == 0 && !s.isGrabbed)
                    s.SetNextAnimType(AnimationType.Paddle);

                // The check comes before the increment: with delayTime 500 and 16 ms updates,
                // delayTimer reaches 512 after 32 updates and pushing starts on the 33rd.
                if (delayTimer >= delayTime)
                {
                    #region Accelerate
                    // An enemy that already sits on DesiredPosition has no direction to speed up in.
                    s.Move(s.DesiredPosition == s.Position ? Vector2.Zero : Vector2.Normalize(s.DesiredPosition - s.Position) * s.AccVelocity);

                    if (s.Velocity.Length() >= s.MaxVelocity)
                    {
                        accing = false;
                        delayTimer = 0;
                    }
                    #endregion
                }
                else
                    delayTimer += elapsedTime;
            }
            else if (s.Velocity.Length() != 0)
            {
                #region Decelerate
                // Braking is twice DecVelocity, while velocityAid keeps steering toward the
                // desired position.
                s.Velocity -= Vector2.Normalize(s.Velocity) * 2f * s.DecVelocity;
                if (s.DesiredPosition != s.Position)
                    s.Velocity += Vector2.Normalize(s.DesiredPosition - s.Position) * velocityAid;

                if (s.Velocity.Length() <= minSpeed)
                    accing = true;
                #endregion
            }
            else accing = true;

            s.UpdateAnimation(elapsedTime);
        }
        /// <summary>
        /// Returns its input unchanged, so this hunt never moves the target point itself.
        /// </summary>
        public Vector2 UpdateDesiredPosition(Vector2 pos)
        {
            return pos;

        }
        public void Receive(Message msg)
        { }
        /// <summary>
        /// Only the three settings are copied; the clone starts in the accelerating phase with
        /// delayTimer at 0.
        /// </summary>
        public IAttribute CloneDeep()
        {
            return new HStepwise(minSpeed, velocityAid, delayTime);
        }
    }
}
