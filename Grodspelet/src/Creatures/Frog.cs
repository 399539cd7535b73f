using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using ParallaxMachine;
using AnimationXMachine;
using MessageMachine;
using HelperMachine;

using Grodspelet.Baubles;
using Grodspelet.Deaths;
using Grodspelet.Behaviours;
using Grodspelet.World;
using Grodspelet.Hunts;
using Grodspelet.Targeting;
using EasyConfig;

namespace Grodspelet.Creatures
{
    /// <summary>
    /// An enemy that gets knocked back by hits, is paralyzed instead of removed when it dies, and
    /// then sinks off screen.
    /// </summary>
    class Frog : Enemy
    {
        private int startHealth;
        private float knockback; //The knockback force imposed on said Frog when colliding with the specified object
        public bool paralyzed;
        public bool knocked;
        public bool nudged;
        public float nudgeTimer;
        public bool justKnocked;
        public int knockTime;
        public int knockTimer; //The timer for this particular knockback, reaches 0 = bye bye knockback
        private Vector2 knockVel;  // The velocity vector induced by the knockback
        

        public Frog(ObjectArt art, Vector2 position, float size, Color tint, float scale, float depth, bool luminous, float glowSize, int health, int maxVelocity, float accVelocity, float decVelocity,
            Color deathTint, Behaviours.Poisoned poisoned, int damage, int pushback, IDeath death,
        IHunt hunt, ITarget target, List<Behaviours.IBehaviour> behaviours, List<IBauble> baubles, bool alive, Vector2 velocity,
        Dictionary<AnimationType, Dictionary<AnimationDir, Animation>> animations, Dictionary<AnimationType, AnimationType> animSequences, float knockback, int knockTime, int startHealth) :
            base(art, position, size, tint, scale, depth, luminous, glowSize, health, maxVelocity, accVelocity, decVelocity, deathTint, poisoned, damage, pushback, 0.3f, death, hunt, target, behaviours,
            baubles, alive, velocity, animations, animSequences)
        {
            // These fields are set before Init because Init resets Health from startHealth.
            this.knockback = knockback;
            this.knockTime = knockTime;
            this.startHealth = startHealth;
            Init();
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public Frog() { }

        public override void Setup(SettingsGroup sg)
        {
            base.Setup(sg);
            knockback = sg.Settings["fKnockback"].GetValueAsFloat();
            knockTimer = 0;
            knockTime = sg.Settings["iKnockTime"].GetValueAsInt();
            knockVel = new Vector2();

            startHealth = sg.Settings["iStartHealth"].GetValueAsInt();
        }

        public override void Init()
        {
            base.Init();
            float xPos;

            //If on left - spawn right otherwise on left
            xPos = Position.X < Grodspelet.ScreenBounds.Right / 2 ? Grodspelet.ScreenBounds.Right + 100 : -100;

            //Throw her in an "mid-air" position (in teh sky)
            Position = new Vector2(xPos, 600);

            // Health starts from iStartHealth, which may differ from the HealthMax passed to the
            // base.
            Health = startHealth;
            paralyzed = false;
            knocked = false;
        }

        public override void Update(int elapsedTime)
        {
            //Update the knockback and nudged touches
            if (knocked)
            {
                knockTimer -= elapsedTime;

                //If the frog is no longer being knocked, return him to standard computations
                if (knockTimer <= 0)
                    knocked = false;
            }
            if (nudged)
            {
                nudgeTimer -= elapsedTime;

                if (nudgeTimer <= 0)
                    nudged = false;
            }

            //If the frog was knocked in the recent time, make him fly!
            if (justKnocked)
            {
                // The knock velocity is applied once, on the frame after the hit, and then the
                // flag is cleared.
                modVelocity = knockVel;
                justKnocked = false;
            }

            if (isGrabbed)
            {
                // A grabbed frog loses 100 health every frame until it dies.
                HealthDecrease(100); //Kill the damn thang!
                base.Update(elapsedTime);
            }
            else if (paralyzed)
            {
                //Update the animation
                UpdateAnimation(elapsedTime);

                //Countdown to deletion
                if (paralyzed && !isGrabbed && CheckScreenBounds() && !World.GameState.bossMode)
                    MessagePasser.Send(new Message((int)MsgTypes.DeleteObject, this, this));

                // Inside the paralyzed branch the frog is never grabbed, because the grabbed case
                // is handled first, so it always accelerates toward negative Y at 0.001 per ms.
                if (!isGrabbed)
                    Velocity.Y -= 0.001f * elapsedTime;
                else if (Velocity.Length() != 0)
                {
                    Velocity -= Vector2.Normalize(Velocity) * DecVelocity;

                    //Stop all velocity
                    if (Velocity.Length() < 1f)
                        Velocity = Vector2.Zero;
                }

                //Update angle
                Angle = FindAngle();
                UpdatePosition(elapsedTime);
            }
            else
                base.Update(elapsedTime);

            //If they end up on the surface - stop all XVel changes
            if (Position.Y == SurfacePos)
                Velocity = modVelocity = Vector2.Zero;

            ReactToSurface(elapsedTime);
        }

        /// <summary>
        /// Kill the damn thang!
        /// </summary>
        /// <returns></returns>
        public override bool Die()
        {
            // Returning false keeps a frog that is already dying from replaying its death sounds
            // and animation.
            if (paralyzed)
                return false;

            paralyzed = true;
            Velocity = Vector2.Zero;
            SetNextAnimType(AnimationType.Dying);

            //Play sounds only when not being carried! Or when not being knocked
            if (!isGrabbed && !knocked)
                MessagePasser.Send(new Message((int)MsgTypes.FrogDeathSound, this, this));

            //Play die sound always!
            MessagePasser.Send(new Message((int)MsgTypes.FrogDying, this, this));

            return true;
        }

        #region COLLISION
        /// <summary>
        /// The collision behaviour
        /// </summary>
        /// <param name="s">The other sprite</param>
        protected override void CollPlayer(Sprite s)
        {
            // The distance is taken before the base collision runs, in case the base handler moves
            // either sprite.
            Vector2 distance = Position - s.Position;

            //Knockback acssuming to be normal to the collider
            base.CollPlayer(s);

            //Calculate the knockback-vel of the Frog
            if (distance != Vector2.Zero)
                knockVel = Vector2.Normalize(distance) * knockback + s.Velocity*1f + ((Player)s).boost.vel * 0.8f;
            else
                //Random knockback if the two are on top/bottom of each other
                knockVel = Vector2.Normalize(new Vector2(HelperMachine.Random.Rand.Next(), HelperMachine.Random.Rand.Next()));


            // The knock message and the paddle animation fire only once per nudge window, while
            // the knock velocity is still refreshed on every contact.
            if (!nudged && !isGrabbed)
            {
                MessagePasser.Send(new Message((int)MsgTypes.KnockbackFrog, s, s));
                SetNextAnimType(AnimationType.Paddle);
                nudgeTimer = knockTime;
            }
            justKnocked = true;
            nudged = true;

        }

        //When colliding with a healthbubble, increase health
        protected override void CollHealthBubble(Sprite s)
        {
            HealthIncrease(((Bubble)s).HealAmount);
            base.CollHealthBubble(s);
        }

        //Idem ologne
        protected override void CollHealthBubbleBig(Sprite s)
        {
            HealthIncrease(((Bubble)s).HealAmount);
            base.CollHealthBubbleBig(s);
        }

        protected override void CollMoose(Sprite s)
        {
            GetHit((Enemy)s);

            base.CollMoose(s);
        }

        protected override void CollPMoose(Sprite s)
        {
            GetHit((Enemy)s);
            base.CollPMoose(s);
        }

        protected override void CollFrog(Sprite s)
        {
            Vector2 distance = Position - s.Position;

            // Unlike the player hit, a frog-to-frog push uses only the fixed knockback force and
            // not the other frog's speed.
            if (distance != Vector2.Zero)
                knockVel = Vector2.Normalize(distance) * knockback;
            else
                //Random knockback if the two are on top/bottom of each other
                knockVel = Vector2.Normalize(new Vector2(HelperMachine.Random.Rand.Next(), HelperMachine.Random.Rand.Next()));

            if (!nudged)
                MessagePasser.Send(new Message((int)MsgTypes.KnockbackFrog, s, s));

            nudged = true;
            // Unlike CollPlayer, every frog contact restarts the nudge timer, so frogs that keep
            // touching stay nudged.
            nudgeTimer = knockTime;

            justKnocked = true;
            
            base.CollFrog(s);
        }

        protected override void CollLeg(Sprite s)
        {
            GetHit((Enemy)s);
            base.CollLeg(s);
        }

        private void GetHit(Enemy s)
        {
            //Dont take a hit if grabbed
            if (isGrabbed)
                return;

            // The knock velocity is recomputed even while the frog is already knocked; only the
            // damage is skipped.
            Vector2 distance = Position - s.Position;

            if (distance != Vector2.Zero)
                knockVel = Vector2.Normalize(distance) * knockback + s.Velocity * 0.9f;
            else
                //Random knockback if the two are on top/bottom of each other
                knockVel = Vector2.Normalize(new Vector2(HelperMachine.Random.Rand.Next(), HelperMachine.Random.Rand.Next()));

            //Decrease health
            //Knockback if not being knocked back
            if (!knocked)
            {
                MessagePasser.Send(new Message((int)MsgTypes.KnockbackFrog, s, s));
                HealthDecrease(s.Damage);
                nextAnimType = AnimationType.Damage;
            }
            
            // A hit that kills the frog sets no knock timer, so the death state takes over from
            // there.
            if (Health > 0)
            {
                justKnocked = true;
                knockTimer = knockTime;
                knocked = true;
            }
        }
        #endregion

        public override IAttribute CloneDeep()
        {
            // Behaviours and baubles are cloned one by one, so the copy shares no mutable state
            // with this frog.
            List<IBehaviour> tempBehaviours = new List<IBehaviour>(behaviours.Count);
            behaviours.ForEach(be => tempBehaviours.Add((IBehaviour)be.CloneDeep()));

            List<IBauble> tempBaubles = new List<IBauble>(baubles.Count);
            baubles.ForEach(ba => tempBaubles.Add((IBauble)ba.CloneDeep()));

            return new Frog(Art, Position, Size, Tint, Scale, Depth, Luminous, GlowSize, HealthMax, MaxVelocity, AccVelocity, DecVelocity,
                DeathTint, poisoned, Damage, Pushback, (IDeath)death.CloneDeep(), (IHunt)hunt.CloneDeep(), (ITarget)target.CloneDeep(), tempBehaviours, tempBaubles, Alive, Velocity,
                CloneAnimations(), AnimationSequences, knockback, knockTime, startHealth);
        }
    }
}
