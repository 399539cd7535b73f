/*
 * Gives a sprite health, capped velocity and a heading angle, and forwards the events that reach
 * it to its own behaviour and bauble lists. Collide looks up the other sprite's ObjectArt in a
 * table built by Init and passes a reused, prebuilt Message carrying that sprite to every bauble
 * and then every behaviour. Update turns Velocity into Angle, and FindAnimationDir turns Angle
 * into one of eight directions. Draw shades the tint toward DeathTint as health falls. Init must
 * run before Collide, and Setup or the full constructor must run before Update, so that colls and
 * the lists exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SoundMachine;
using ParallaxMachine;
using AnimationXMachine;
using EasyConfig;
using ShaderMachine;
using MessageMachine;
using HelperMachine;
using Grodspelet.World;
using Grodspelet.Behaviours;
using Grodspelet.Baubles;

namespace Grodspelet.Creatures
{
    public class MovableSprite : Sprite
    {
		/// <summary>
		/// One sixteenth of a full turn; FindAnimationDir uses its odd multiples as the edges of
		/// eight 45-degree sectors, each centred on a compass direction.
		/// </summary>
		private const float piByEight = (float)Math.PI / 8;
		/// <summary>
		/// Milliseconds left before the next surface ring; ReactToSurface counts it down while the
		/// sprite sits at the surface and resets it to RING_TIME after each ring. If it is set to
		/// 0, the countdown stops.
		/// </summary>
		protected int ringTime = RING_TIME;
		protected const int RING_TIME = 800;
        #region set or load
        /// <summary>
        /// Draw divides Health by HealthMax, so HealthMax is expected to be positive.
        /// </summary>
        public int HealthMax { get; private set; }
        public int Health { get; set; }
        public int BreatheFreq { get; private set; }
        /// <summary>
        /// Move caps the length of Velocity at this value.
        /// </summary>
        public int MaxVelocity { get; protected set; }
        /// <summary>
        /// Each Move call subtracts this from either velocity axis that has no input, stopping at
        /// zero.
        /// </summary>
        public float DecVelocity { get; private set; }
        #endregion
        #region set or initial
		/// <summary>
		/// Radians, 0 pointing up and growing clockwise on screen, kept in [0, 2π) by FindAngle.
		/// </summary>
		public float Angle { get; set; }
        #endregion
        #region MessageMachine
        /// <summary>
        /// Built once in Init and reused: each handler overwrites extraInfo with the current
        /// collider, so a receiver that keeps the message will see the next collider's value.
        /// </summary>
        Message msgCollWithHealthBubble;
        Message msgCollWithHealthBubbleSound;
        Message msgCollWithPoisonBubble;
        Message msgCollWithPoisonBubbleSound;
        Message msgCollWithMoose;
        Message msgCollWithPMoose;
        Message msgCollWithJelly;
        Message msgCollWithPJelly;
        Message msgCollWithPlayer;
        Message msgCollWithFrog;
        Message msgCollWithBoss;
        Message msgCollWithLeg;
        #endregion
        public Color DeathTint;
        /// <summary>
        /// Handlers keyed by the other sprite's ObjectArt; Collide ignores any art that is not in
        /// the table.
        /// </summary>
        protected Dictionary<ObjectArt, Action<Sprite>> colls;
        /// <summary>
        /// Setup also appends this instance to behaviours, and CloneDeep keeps the link by putting
        /// the cloned Poisoned in both places.
        /// </summary>
        public Poisoned poisoned;
        public List<IBehaviour> behaviours;
        public List<IBauble> baubles;
        /// <summary>
        /// At the surface its Y is zeroed, and a nonzero X skips the surface animation and clears
        /// mirroring.
        /// </summary>
        public Vector2 modVelocity;
        /// <summary>
        /// Vertical input and damping in Move are skipped only when the sprite is grabbed and its
        /// Health is 0.
        /// </summary>
        public bool isGrabbed;
        Message msgAnimationFinished;
        /// <summary>
        /// When true, ReactToSurface still updates SurfacePos but leaves the sprite alone.
        /// </summary>
        protected bool ignoreSurface;

        public MovableSprite(ObjectArt art, Vector2 position, float size, Color tint, float scale, float depth,
            bool luminous, float glowSize, int health, int maxVelocity, float accVelocity, float decVelocity,
            Color deathTint, Poisoned poisoned, List<IBehaviour> behaviours, List<IBauble> baubles,
            bool alive, Vector2 velocity, Dictionary<AnimationType, Dictionary<AnimationDir, Animation>> animations,
            Dictionary<AnimationType, AnimationType> animSequences)
            : base(art, position, size, tint, scale, depth, luminous, glowSize,
            alive, velocity, animations, animSequences)
        {
            // A new sprite starts at full health.
            HealthMax = Health = health;

            MaxVelocity = maxVelocity;
            AccVelocity = accVelocity;
            DecVelocity = decVelocity;

            this.behaviours = behaviours;
            this.baubles = baubles;
			this.DeathTint = deathTint;
            this.poisoned = poisoned;
            // Init runs last, so the collision table and messages exist as soon as construction
            // ends.
            Init();
        }

        /// <summary>
        /// Leaves health, lists and the collision table unset; Update and Collide need Setup and
        /// Init first.
        /// </summary>
        public MovableSprite()
        {
        }

        #region setups
        public override void Setup(SettingsGroup sg)
        {
            base.Setup(sg);
            try
            {
                // Reading a missing or malformed key throws, and the exception is rethrown to the
                // caller.
                Health = HealthMax = sg.Settings["iHealth"].GetValueAsInt();
                MaxVelocity = sg.Settings["iMaxVelocity"].GetValueAsInt();
                AccVelocity = sg.Settings["fAccVelocity"].GetValueAsFloat();
                DecVelocity = sg.Settings["fDecVelocity"].GetValueAsFloat();
				DeathTint = Converters.ColorFromInt3(sg.Settings["i3DeathTint"].GetValueAsIntArray());
                // The Poisoned created here starts with zero values.
                poisoned = new Poisoned(0, 0, 0, this);
            }
            catch (Exception e)
            {
                throw e;
            }
            // Poisoned is appended after the configured behaviours, so it updates and receives
            // messages after them.
            behaviours = Spawner.BehaviourSetup(sg.Settings["Behaviours"].GetValueAsStringArray(), sg);
            baubles = Spawner.BaubleSetup(sg.Settings["Baubles"].GetValueAsStringArray(), sg);
			behaviours.Add(poisoned);
        }
        public override void Init()
        {
            base.Init();
            Angle = 0;
            // A new table replaces any old one, so calling Init again rebuilds it rather than
            // adding duplicate keys. The moose arts share one handler, and so do the pMoose arts.
            colls = new Dictionary<ObjectArt, Action<Sprite>>();
			colls.Add(ObjectArt.bubbleMedium, CollHealthBubble);
			colls.Add(ObjectArt.bubbleBig, CollHealthBubbleBig);
            colls.Add(ObjectArt.jelly, CollJelly);
            colls.Add(ObjectArt.jellyLeg, CollLeg);
            colls.Add(ObjectArt.moose, CollMoose);
            colls.Add(ObjectArt.fastMoose, CollMoose);
            colls.Add(ObjectArt.player, CollPlayer);
            colls.Add(ObjectArt.pMoose, CollPMoose);
            colls.Add(ObjectArt.pJelly, CollPJelly);
            colls.Add(ObjectArt.fastPMoose, CollPMoose);
            colls.Add(ObjectArt.bubblePoison, CollPoisonBubble);
            colls.Add(ObjectArt.bubblePoisonBig, CollPoisonBubbleBig);
            colls.Add(ObjectArt.frog, CollFrog);
            colls.Add(ObjectArt.bossJelly, CollBoss);

            msgAnimationFinished = new Message((int)MessageTag.ANIMATION_FINISHED, this, this);
            msgCollWithBoss = new Message((int)MessageTag.COLL_BOSS, null, this);
            msgCollWithFrog = new Message((int)MessageTag.COLL_FROG, null, this);
            msgCollWithJelly = new Message((int)MessageTag.COLL_JELLY, null, this);
            msgCollWithPJelly = new Message((int)MessageTag.COLL_PJELLY, null, this);
            msgCollWithMoose = new Message((int)MessageTag.COLL_MOOSE, null, this);
            msgCollWithPMoose = new Message((int)MessageTag.COLL_PMOOSE, null, this);
            msgCollWithPlayer = new Message((int)MessageTag.COLL_PLAYER, null, this);
            msgCollWithLeg = new Message((int)MessageTag.COLL_LEG, null, this);
            msgCollWithHealthBubble = new Message((int)MessageTag.COLL_HEALTH, null, this);
            // The sound messages go to MessagePasser and not to this sprite's parts.
            msgCollWithHealthBubbleSound = new Message((int)MessageTag.PLAY_SFX_HEALTH, null, this);
            msgCollWithPoisonBubble = new Message((int)MessageTag.COLL_POISON, null, this);
            msgCollWithPoisonBubbleSound = new Message((int)MessageTag.PLAY_SFX_POISON, null, this);
        }
        #endregion
        #region update, draw
        public override void Update(int elapsedTime)
        {
            // With zero velocity, FindAngle returns the current Angle, so a stopped sprite keeps
            // its last heading.
            if (!lockPosition) Angle = FindAngle();
            if (Alive)
            {
                // Behaviours and baubles are frozen while the sprite is not alive; behaviours run
                // before baubles.
                behaviours.ForEach((b) => b.Update(elapsedTime, this));
                baubles.ForEach((b) => b.Update(elapsedTime, this));
            }

			// For Enemy instances, base Sprite.Update is not run from here.
			if (!(this is Enemy))
				base.Update(elapsedTime);
        }

		public override bool SetAnimation(AnimationType type, AnimationDir dir)
		{
			return base.SetAnimation(type, dir);
		}

		public override void Draw(SpriteBatch spriteBatch, Texture2D texture)
		{
			// Interpolates from DeathTint to Tint by the health ratio. Example: Tint (1,1,1),
			// DeathTint (0.5,0,0), Health 25 of 100 gives difference (0.5,1,1) × 0.25 + (0.5,0,0)
			// = (0.625,0.25,0.25). At full health it is Tint, at 0 it is DeathTint.
			Vector3 difference = Tint.ToVector3() - DeathTint.ToVector3();
			Color c = new Color(DeathTint.ToVector3() + difference * ((float)Health / (float)HealthMax));
			// Alpha always comes from Tint, not from the blend.
			c.A = Tint.A;
			Draw(spriteBatch, texture, c, Angle);
			baubles.ForEach((b) => b.Draw(spriteBatch, this));
		}
        #endregion
        #region animation
        public override void AnimationFinished()
        {
            SendMsgToAllParts(msgAnimationFinished);
        }
        #endregion
        #region collision
        public override void Collide(Sprite s)
        {
            if (colls.ContainsKey(s.Art))
            {
                colls[s.Art].Invoke(s);
            }
        }
        protected virtual void CollHealthBubble(Sprite s)
        {
            // A medium bubble counts only while its Y is above the screen's bottom edge; the big
            // bubble handler has no such check.
            if (s.Position.Y < Grodspelet.ScreenBounds.Bottom)
            {
                msgCollWithHealthBubble.extraInfo = s;
                SendMsgToAllParts(msgCollWithHealthBubble);
                MessagePasser.Send(msgCollWithHealthBubbleSound);
            }
        }
		protected virtual void CollHealthBubbleBig(Sprite s)
		{
			msgCollWithHealthBubble.extraInfo = s;
			SendMsgToAllParts(msgCollWithHealthBubble);
			MessagePasser.Send(msgCollWithHealthBubbleSound);
		}
        protected virtual void CollPoisonBubble(Sprite s)
        {
            msgCollWithPoisonBubble.extraInfo = s;
            SendMsgToAllParts(msgCollWithPoisonBubble);
            MessagePasser.Send(msgCollWithPoisonBubbleSound);
        }
		protected virtual void CollPoisonBubbleBig(Sprite s)
		{
			msgCollWithPoisonBubble.extraInfo = s;
			SendMsgToAllParts(msgCollWithPoisonBubble);
			MessagePasser.Send(msgCollWithPoisonBubbleSound);
		}
        protected virtual void CollMoose(Sprite s)
        {
            msgCollWithMoose.extraInfo = s;
            SendMsgToAllParts(msgCollWithMoose);
        }
        protected virtual void CollPMoose(Sprite s)
        {
            msgCollWithPMoose.extraInfo = s;
            SendMsgToAllParts(msgCollWithPMoose);
        }
        protected virtual void CollJelly(Sprite s)
        {
            msgCollWithJelly.extraInfo = s;
            SendMsgToAllParts(msgCollWithJelly);
        }
        protected virtual void CollLeg(Sprite s)
        {
            msgCollWithLeg.extraInfo = s;
            SendMsgToAllParts(msgCollWithLeg);
        }
        protected virtual void CollPJelly(Sprite s)
        {
            msgCollWithPJelly.extraInfo = s;
            SendMsgToAllParts(msgCollWithPJelly);
        }
        protected virtual void CollPlayer(Sprite s)
        {
            msgCollWithPlayer.extraInfo = s;
            SendMsgToAllParts(msgCollWithPlayer);
        }
        protected virtual void CollFrog(Sprite s)
        {
            msgCollWithFrog.extraInfo = s;
            SendMsgToAllParts(msgCollWithFrog);
        }
        protected virtual void CollBoss(Sprite s)
        {
            msgCollWithBoss.extraInfo = s;
            SendMsgToAllParts(msgCollWithBoss);
        }
        #endregion
        /// <summary>
        /// Direction is added straight to Velocity as a per-call change. An axis with no input
        /// decays toward 0 without crossing it: X of 3 with DecVelocity 1 goes 2, 1, 0 and stays
        /// there, and -0.5 goes to 0 through Math.Min.
        /// </summary>
        public void Move(Vector2 direction)
        {
            if (direction.X != 0)
            {
                Velocity.X += direction.X;
            }
            else
            {
                Velocity.X = Velocity.X > 0 ? Math.Max(0, Velocity.X - DecVelocity) : Math.Min(0, Velocity.X + DecVelocity);
            }

			// The vertical axis is left untouched only when both conditions hold: grabbed and at
			// zero health.
			if (!isGrabbed || Health != 0)
			{
				if (direction.Y != 0)
				{
					Velocity.Y += direction.Y;
				}
				else
				{
					Velocity.Y = Velocity.Y > 0 ? Math.Max(0, Velocity.Y - DecVelocity) : Math.Min(0, Velocity.Y + DecVelocity);
				}
			}
            // Rescales but keeps the direction: Velocity (6,8) with MaxVelocity 5 has length 10
            // and becomes (3,4). Normalize runs only on a nonzero length here.
            if (Velocity.Length() > MaxVelocity)
            {
                Vector2 normalized = Vector2.Normalize(Velocity);
                Velocity = normalized * MaxVelocity;
            }
        }

        protected virtual void ReactToSurface(int elapsedTime)
        {
			// Surface height follows the camera only once its Y passes 10; camera Y 100 gives 485
			// - 50 = 435. Otherwise the last stored value is kept.
			if (GameState.CamPosition.Y > 10)
			{
				Sprite.SurfacePos = 485f - (GameState.CamPosition.Y / 2);
			}
            // The +2 lets a sprite just under the surface count as surfaced. It then regains full
            // health, loses vertical motion and snaps to the surface line.
            if (Position.Y <= Sprite.SurfacePos + 2 && !ignoreSurface)
            {
                HealthIncrease(HealthMax);
                Velocity = new Vector2(Velocity.X, 0);
                modVelocity = new Vector2(modVelocity.X, 0);
                Position.Y = Sprite.SurfacePos;
                // Facing follows horizontal velocity, and zero X speed keeps the previous
                // mirroring.
                if (modVelocity.X == 0)
                {
                    if (Velocity.X < 0)
                        Mirror = SpriteEffects.FlipHorizontally;
                    else if (Velocity.X > 0)
                        Mirror = SpriteEffects.None;
                    SetAnimation(AnimationType.Surface, AnimationDir.None);
                    Angle = 0;
                }
				else
				{
					Mirror = SpriteEffects.None;
				}
                // With 16 ms frames, 800 counts down to 0 on the 50th frame, which sends a ring 5
                // units above the surface and restarts the count.
                if (ringTime != 0)
                {
                    ringTime -= elapsedTime;
                    if (ringTime <= 0)
                    {
                        ringTime = RING_TIME;
                        MessagePasser.Send(new Message((int)MessageTag.SPAWN_RING, new Vector2(Position.X, Sprite.SurfacePos - 5), this));
                    }
                }
            }
        }

        public void HealthIncrease(int amount)
        {
            // Clamped at HealthMax, so HealthIncrease(HealthMax) always refills to full.
            Health = Math.Min(HealthMax, Health + amount);
        }
        public bool HealthDecrease(int amount)
        {
			// A position-locked sprite takes no damage and never reports death.
			if (lockPosition)
				return false;
            Health = Math.Max(0, Health - amount);
			// Returns true whenever Health ends at 0, including repeated hits on a sprite already
			// at 0. Example: 10 - 15 clamps to 0 and returns true.
			return Health == 0;
        }

        public virtual bool Suffocate()
        {
            // A paralyzed frog cannot suffocate: the short-circuit skips Die, and the cast runs
            // only after Art confirms a frog.
            return !(Art == ObjectArt.frog && ((Frog)this).paralyzed) && Die();
        }

		/// <summary>
		/// Baubles receive each message before behaviours.
		/// </summary>
		protected virtual void SendMsgToAllParts(Message msg)
        {
            foreach (var b in baubles)
            {
                b.Receive(msg);
            }
            foreach (var b in behaviours)
            {
                b.Receive(msg);
            }
        }

		/// <summary>
		/// Baubles get the next animation type before the base sprite records it.
		/// </summary>
		public override void SetNextAnimType(AnimationType type)
		{
			foreach (var b in baubles)
			{
				b.SetNextAnimType(type);
			}
			base.SetNextAnimType(type);
		}
        #region directions
        protected override AnimationDir FindAnimationDir()
        {
            // Boundary angles go to the first branch that matches, so exactly piByEight is Up. A
            // rightward heading of π/2 (4 × piByEight) falls into Right.
            if (Angle <= piByEight || Angle >= 15 * piByEight)
                return AnimationDir.Up;
            else if (Angle <= 3 * piByEight && Angle >= piByEight)
                return AnimationDir.RightUp;
            else if (Angle <= 5 * piByEight && Angle >= 3 * piByEight)
                return AnimationDir.Right;
            else if (Angle <= 7 * piByEight && Angle >= 5 * piByEight)
                return AnimationDir.RightDown;
            else if (Angle <= 9 * piByEight && Angle >= 7 * piByEight)
                return AnimationDir.Down;
            else if (Angle <= 11 * piByEight && Angle >= 9 * piByEight)
                return AnimationDir.LeftDown;
            else if (Angle <= 13 * piByEight && Angle >= 11 * piByEight)
                return AnimationDir.Left;
            else return AnimationDir.LeftUp;
        }

        public float FindAngle()
        {
            if (Velocity.Length() == 0)
                return Angle;
            // Arguments are swapped and Y is negated because screen Y grows downward: (0,-1) gives
            // 0 (up), (1,0) gives π/2 (right), and (-1,0) gives -π/2, which is shifted to 3π/2
            // (left).
            float angle = (float)Math.Atan2(Velocity.X, -Velocity.Y);
            if (angle < 0)
                angle += MathHelper.TwoPi;
            return angle;
        }

        public float FindAngle(Vector2 dir)
        {
            if (dir.Length() == 0)
                return Angle;
            // Same mapping as the parameterless overload, applied to a given direction instead of
            // Velocity.
            float angle = (float)Math.Atan2(dir.X, -dir.Y);
            if (angle < 0)
                angle += MathHelper.TwoPi;
            return angle;
        }
        #endregion
        /// <summary>
        /// The clone is always a plain MovableSprite, whatever subclass this instance is.
        /// </summary>
        public override IAttribute CloneDeep()
        {
            // The clone gets its own copies of the behaviours and baubles, its Poisoned among them.
            // It passes null animation sequences and starts at full health.
            Poisoned clonePoisoned = (Poisoned)poisoned.CloneDeep();
            MovableSprite clone = new MovableSprite(Art, Position, Size, Tint, Scale, Depth, Luminous, GlowSize,
                                            HealthMax, MaxVelocity, AccVelocity, DecVelocity, DeathTint, clonePoisoned,
                                            behaviours.ConvertAll(b => b == poisoned ? clonePoisoned : (IBehaviour)b.CloneDeep()),
                                            baubles.ConvertAll(b => (IBauble)b.CloneDeep()), Alive, Velocity, this.CloneAnimations(), null);
            return clone;
        }
    }
}
