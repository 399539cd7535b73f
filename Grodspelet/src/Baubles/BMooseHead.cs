/*
 * Draws a creature's head that turns toward the player within a limited swing and follows the
 * body's rotation and velocity. It fades toward a death tint as health falls and picks its
 * animation from messages. Update works out the head angle each frame from the player's direction,
 * a Pulldown override and whether the body is alive. Draw turns the stored dislocation into a
 * rotated offset from the body. Receive switches between Idle, NearDeath and Damage, and takes
 * jelly pushes that Update adds up into a temporary offset. Init must run after dislocation is
 * set, because it saves the value that Update restores after Pulldown.
 */
using System;
using Grodspelet.World;
using Grodspelet.Behaviours;
using Grodspelet.Creatures;
using HelperMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MessageMachine;

namespace Grodspelet.Baubles
{
    class BMooseHead: BLookingHead
    {
        /// <summary>
        /// angleMax and angleVel are in radians, angleVel per millisecond. angleOffset is the
        /// head's swing relative to the body, and angleDesired is the direction from the player to
        /// the creature.
        /// </summary>
        private float angleMax;
        private float angleVel;
        private float angleOffset;
        private float angleDesired;

        private bool turn90degrees;

        Vector2 distanceMoved, moveVel;
        int moveTimer;


        private Vector2 originalDislocation;

        float velDisFactor;

        public Color DeathTint;
        
        bool isNearDeath;
        
        #region Constructors
        
        /// <summary>
        /// Clones the entry's sprite so each head animates on its own, then hands over to the full
        /// constructor.
        /// </summary>
        public BMooseHead(DictEntry dictEntry, Vector2 dislocation, float angleMax, float angleVel, float velDisFactor, 
            Color deathTint, bool turn90degrees)
            : this(dictEntry.sprite.CloneDeep() as Sprite, dictEntry.texture, dislocation, angleMax, angleVel, velDisFactor, deathTint, turn90degrees)
        {

        }
        
        public BMooseHead(Sprite sprite, Texture2D texture, Vector2 dislocation, float angleMax, float angleVel, 
                                float velDisFactor, Color deathTint, bool Turn90degrees)
            : base(sprite, texture, dislocation)
        {
            this.angleMax = angleMax;
            this.angleVel = angleVel;
            this.velDisFactor = velDisFactor;
            DeathTint = deathTint;
            turn90degrees = Turn90degrees;
            // Runs after the base constructor has set dislocation, so Init captures it as
            // originalDislocation.
            Init();

        } 
        
        public BMooseHead()
        {

        }
        
        #endregion

        #region IBauble Members

        public override void Setup(EasyConfig.SettingsGroup sg)
		{
            base.Setup(sg);
            turn90degrees = sg.Settings["BMooseHead_bTurn90Degrees"].GetValueAsBool();
            // Angles are configured in degrees and stored in radians. angleVel is then in radians
            // per millisecond, because Update multiplies it by elapsedTime.
            angleMax = MathHelper.ToRadians(sg.Settings["BMooseHead_fAngleMax"].GetValueAsFloat());
            angleVel = MathHelper.ToRadians(sg.Settings["BMooseHead_fAngleVel"].GetValueAsFloat());
            velDisFactor = sg.Settings["BMooseHead_fVelDisFactor"].GetValueAsFloat();
            DeathTint = HelperMachine.Converters.ColorFromInt3(sg.Settings["BMooseHead_i3DeathTint"].GetValueAsIntArray());


        }

        public override void Init()
        {
            base.Init();

            angle = 0;
            angleDesired = 0;
            originalDislocation = dislocation;

            distanceMoved = moveVel = Vector2.Zero;
            moveTimer = 0;
        }

        public override void Update(int elapsedTime, MovableSprite s)
        {
            
            base.Update(elapsedTime, s);
            
            if (s.CurrentAnimationType == AnimationType.Pulldown)
            {                
                // During Pulldown the head sits at a fixed offset with angle set to a whole turn,
                // whatever the player does.
                dislocation = new Vector2(-40, 0);
                angle = MathHelper.Pi * 2;
                
            }
            else
            {
                dislocation = originalDislocation;

                // While the body's position is locked, angleDesired keeps its last value.
                if (!s.lockPosition)
                    angleDesired = (float)Math.Atan2(s.Position.Y - ObjectManager.PlayerPosition.Y, s.Position.X - ObjectManager.PlayerPosition.X);


                // The offset moves one step of angleVel * elapsedTime per frame, so it never
                // settles and flips around its target by one step; for example, 0.001 rad/ms at 16
                // ms frames is 0.016 rad per frame. The unmirrored branch steps in the reverse
                // direction, and the two branches add or subtract a quarter turn to match the
                // facing.
                if (s.Mirror == SpriteEffects.FlipHorizontally)
                {
                    if (angleOffset < angleDesired)
                        angleOffset += angleVel * elapsedTime;
                    else
                        angleOffset -= angleVel * elapsedTime;
                    // When angleDesired lies beyond the swing limit, the clamp holds the offset at
                    // -angleMax or angleMax.
                    angleOffset = MathHelper.Clamp(angleOffset, -angleMax, angleMax);
                    angle = s.Angle + angleOffset + MathHelper.Pi / 2;
                }
                else
                {
                    if (angleOffset < angleDesired)
                        angleOffset -= angleVel * elapsedTime;
                    else
                        angleOffset += angleVel * elapsedTime;
                    angleOffset = MathHelper.Clamp(angleOffset, -angleMax, angleMax);
                    angle = s.Angle + angleOffset - MathHelper.Pi / 2;
                }

                if (turn90degrees) angle += MathHelper.Pi / 2;
            }

            // moveVel is not cleared when the push ends; it has no effect while moveTimer is zero.
            if (moveTimer != 0)
            {
                distanceMoved += moveVel * elapsedTime;
                moveTimer -= elapsedTime;
                if (moveTimer <= 0)
                {
                    moveTimer = 0;
                    distanceMoved = Vector2.Zero;
                }
            }

            // A dead body always draws the head unrotated, overriding both branches above.
            if (!s.Alive)
                angle = 0;
        }

        public override void Draw(SpriteBatch spriteBatch, MovableSprite s)
        {
            // Blends the tint from DeathTint at zero health to the sprite tint at full health. For
            // example, a white tint over a red death tint at 50 of 100 health gives (1, 0.5, 0.5).
            // Alpha always comes from the sprite tint.
            Vector3 colorDiff = sprite.Tint.ToVector3() - DeathTint.ToVector3();
            Color drawTint = new Color(DeathTint.ToVector3() + colorDiff * (s.Health / (float)s.HealthMax));
            drawTint.A = sprite.Tint.A;

            // dislocation's Y becomes the X offset, negated when the sprite is mirrored, and its
            // negated X becomes the Y offset. The result is then rotated about the Z axis by the
            // body angle; for example, (10, 4) unmirrored at angle 0 gives an offset of (4, -10).
            // Velocity times velDisFactor and the jelly offset are added after the rotation.
            spriteBatch.Draw(sprite.GetAnimationTexture(),
                                s.Position + Vector2.Transform(new Vector2(s.Mirror == SpriteEffects.None ? dislocation.Y : -dislocation.Y, -dislocation.X),
                                Quaternion.CreateFromYawPitchRoll(0, 0, s.Angle))
                                + s.Velocity * velDisFactor + distanceMoved,
                                sprite.GetAnimationFrame(),
                                drawTint,
                                angle,
                                sprite.Origin,
                                sprite.Scale,
                                s.Mirror,
                                sprite.Depth);
            
        }

        public override void SetNextAnimType(AnimationType type)
        {
            // Once Death is playing nothing replaces it. Otherwise a new type only starts from
            // Idle, except Death, which always gets through, so Damage never interrupts another
            // animation.
            if (sprite.CurrentAnimationType != AnimationType.Death)
            {
                if (sprite.CurrentAnimationType == AnimationType.Idle || type == AnimationType.Death)
                    base.SetNextAnimType(type);
            }
        }

        #endregion

        #region ISubscriber Members

        public override void Receive(Message msg)
        {
            switch ((Msgs)msg.msgType)
            {

                case Msgs.animationFinished:
                    // Only the end of this head's own sprite animation counts, and it then returns
                    // to NearDeath or Idle according to the last nearDeath message.
                    if (msg.sender == sprite)
                    {
                        if (isNearDeath)
                            SetAnimation(AnimationType.NearDeath, AnimationDir.None);
                        else
                            SetAnimation(AnimationType.Idle, AnimationDir.None);
                    }
                    break;
                case Msgs.collWithPoisonBubble:
                    SetNextAnimType(AnimationType.Damage);
                    break;

                case Msgs.nearDeath:
                    // extraInfo must be a bool. This case calls SetAnimation, not the
                    // SetNextAnimType override above.
                    isNearDeath = (bool)msg.extraInfo;
                    if (isNearDeath)
                        SetAnimation(AnimationType.NearDeath, AnimationDir.None);
                    else
                        SetAnimation(AnimationType.Idle, AnimationDir.None);
                    break;

                case Msgs.turnToJelly:
                    
                    // turnToJelly and turnToPJelly are handled the same way. Each carries a tuple
                    // of velocity per millisecond and duration in milliseconds, which replaces any
                    // push in progress.
                    BasicParts.Tuple<Vector2,int> temp = (BasicParts.Tuple<Vector2,int>)msg.extraInfo;
                    moveVel = temp.Item1;
                    moveTimer = temp.Item2;

                    break;

                case Msgs.turnToPJelly:

                    BasicParts.Tuple<Vector2, int> temp2 = (BasicParts.Tuple<Vector2, int>)msg.extraInfo;
                    moveVel = temp2.Item1;
                    moveTimer = temp2.Item2;

                    break;
            }
        }

        #endregion

        #region IAttribute Members

        public override IAttribute CloneDeep()
        {
            // The clone goes through the full constructor, which calls Init. It therefore starts
            // unrotated, unpushed and not near death, with originalDislocation taken from the
            // current dislocation.
            return new BMooseHead((Sprite)sprite.CloneDeep(), texture, dislocation, angleMax, angleVel, velDisFactor, DeathTint, turn90degrees);
        }

        #endregion
    }
}
