/*
 * An enemy creature built on MovableSprite whose behaviour is split into three swappable parts:
 * target picks DesiredPosition from the player's position, hunt moves it while alive, and death
 * runs once Die has started it. The full constructor or Setup supplies these parts, Init
 * subscribes to game messages, and Receive forwards every message to all parts before handling
 * bossStart itself. Collision handlers change health for poison bubbles and push the enemy away
 * from other enemies through modVelocity, which UpdatePosition adds to Velocity and then decays by
 * KnockbackDec.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using MessageMachine;

using Grodspelet.Behaviours;
using Grodspelet.World;
using Grodspelet.Baubles;
using Grodspelet.Targeting;
using Grodspelet.Hunts;
using Grodspelet.Deaths;
using EasyConfig;

namespace Grodspelet.Creatures
{
    class Enemy : MovableSprite, MessageMachine.ISubscriber
    {
        /// <summary>
        /// Where target wants the enemy; zeroed by Init and recomputed each Update while alive and
        /// not grabbing.
        /// </summary>
        public Vector2 DesiredPosition { get; set; }
        protected IHunt hunt;
        protected ITarget target;
        public int Damage { get; private set; }
        /// <summary>
        /// How hard this enemy pushes others: GetPushbacked on the other enemy reads it from the
        /// sprite it hit.
        /// </summary>
        public int Pushback { get; private set; }
        /// <summary>
        /// Removed from modVelocity's length once per UpdatePosition call, regardless of
        /// elapsedTime.
        /// </summary>
        public float KnockbackDec { get; set; }
        public IDeath death;
        /// <summary>
        /// While true, Update skips all three parts, Die refuses, and pushback is bent sideways.
        /// </summary>
        public bool isGrabbing;

        public Enemy(ObjectArt art, Vector2 position, float size, Color tint, float scale, float depth, bool luminous, float glowSize,
            int health, int maxVelocity, float accVelocity, float decVelocity, Color deathTint, Poisoned poisoned, int damage, int pushback, float knockbackDec, 
            IDeath death, IHunt hunt, ITarget target, List<Behaviours.IBehaviour> behaviours, List<Baubles.IBauble> baubles, bool alive, Vector2 velocity,
            Dictionary<AnimationType, Dictionary<AnimationDir, AnimationXMachine.Animation>> animations, Dictionary<AnimationType, AnimationType> animSequences)
            : base(art, position, size, tint, scale, depth, luminous, glowSize, health, maxVelocity, accVelocity, decVelocity, deathTint, poisoned, behaviours, baubles, alive, velocity, animations, animSequences)
        {
            Damage = damage;
            Pushback = pushback;
            KnockbackDec = knockbackDec;
            this.death = death;
            this.hunt = hunt;
            this.target = target;
            Init();
        }
        public Enemy()
        { }

        /// <summary>
        /// Unlike the full constructor, Setup does not call Init.
        /// </summary>
        public override void Setup(SettingsGroup sg)
        {
            base.Setup(sg);
            try
            {
                Damage = sg.Settings["iDamage"].GetValueAsInt();
                Pushback = sg.Settings["iPushback"].GetValueAsInt();
                KnockbackDec = sg.Settings["fKnockbackDec"].GetValueAsFloat();
            }
            catch (Exception e)
            {
                throw e;
            }

            // Parts are built by name under the Deaths, Hunts and Targeting prefixes; the cast
            // throws if the result has another type.
            death = (IDeath)World.Spawner.AttributeSetup("Deaths." + sg.Settings["Death"].GetValueAsString(), sg);
            hunt = (IHunt)World.Spawner.AttributeSetup("Hunts." + sg.Settings["Hunt"].GetValueAsString(), sg);
            target = (ITarget)World.Spawner.AttributeSetup("Targeting." + sg.Settings["Target"].GetValueAsString(), sg);
        }

        public override void Init()
        {
            base.Init();
            DesiredPosition = Vector2.Zero;
            MessagePasser.Subscribe((int)Msgs.wake, this);
            MessagePasser.Subscribe((int)Msgs.turnToJelly, this);
            MessagePasser.Subscribe((int)Msgs.turnToPJelly, this);
            MessagePasser.Subscribe((int)Msgs.turnToPMoose, this);
            MessagePasser.Subscribe((int)Msgs.resetEnemy, this);
            MessagePasser.Subscribe((int)Msgs.bossStart, this);
            // Defaults fill only an empty sequence map; each entry names the animation that
            // follows its key, and Conversion and ConversionPart2 point at each other.
            if (AnimationSequences.Count < 1)
            {
                AnimationSequences.Add(AnimationType.Paddle, AnimationType.Idle);
                AnimationSequences.Add(AnimationType.Damage, AnimationType.Idle);
                AnimationSequences.Add(AnimationType.Boost, AnimationType.Idle);
                AnimationSequences.Add(AnimationType.Dying, AnimationType.Death);
                AnimationSequences.Add(AnimationType.ConversionStart, AnimationType.Conversion);
                AnimationSequences.Add(AnimationType.Conversion, AnimationType.ConversionPart2);
                AnimationSequences.Add(AnimationType.ConversionPart2, AnimationType.Conversion);
                AnimationSequences.Add(AnimationType.ConversionFinished, AnimationType.ConversionFinished2);
            }
        }
        
        /// <summary>
        /// Parts update first so the base update and movement see this frame's DesiredPosition and
        /// hunt changes.
        /// </summary>
        public override void Update(int elapsedTime)
        {
            if (!isGrabbing)
            {
                if (Alive)
                {
                    DesiredPosition = target.UpdateDesiredPosition(ObjectManager.PlayerPosition);
                    hunt.Update(elapsedTime, this);
                }
                else
                {
                    death.Update(elapsedTime, this);
                }
            }

            base.Update(elapsedTime);

            // A locked position skips movement and with it the knockback decay.
            if (!lockPosition)
                UpdatePosition(elapsedTime);

            DetermineAnimation();

            //OnScreen stuff
            if (!GameState.bossMode || ObjectManager.boss.isSpawningStuff)
                ClampToBorders();

            // Knockback is dropped whenever CheckScreenBounds reports true, the same test that
            // stops Die.
            if (CheckScreenBounds())
                modVelocity = Vector2.Zero;
        }

        protected override void DetermineAnimation()
        {
            base.DetermineAnimation();
        }

        public override void UpdatePosition(int elapsedTime)
        {
            base.UpdatePosition(elapsedTime, Velocity + modVelocity);
            if(modVelocity.Length() > 0)
            {
                modVelocity -= Vector2.Normalize(modVelocity) * KnockbackDec;
                // The snap keeps a fixed step from reversing a shorter vector; e.g. length 2.5
                // with KnockbackDec 1 becomes 1.5, then 0.5, which is below 1 and zeroed.
                if (modVelocity.Length() < KnockbackDec)
                {
                    modVelocity = Vector2.Zero;
                }
            }
        }


        /// <summary>
        /// Copies placement, look and motion only; health, Alive, parts and combat stats stay
        /// unchanged.
        /// </summary>
        public void CopyFrom(Enemy e)
        {
            Angle = e.Angle;
            DesiredPosition = e.DesiredPosition;
            Mirror = e.Mirror;
            Scale = e.Scale;
            modVelocity = e.modVelocity;
            nextAnimType = e.nextAnimType;
            Position = e.Position;
            Tint = e.Tint;
            Velocity = e.Velocity;
        }

        /// <summary>
        /// Sends addScore with this enemy as both payload and sender, and restores full health.
        /// </summary>
        public void Resurrect()
        {
            Alive = true;
            MessagePasser.Send(new Message((int)Msgs.addScore, this, this));
            SetAnimation(AnimationType.Idle, AnimationDir.None);
            Health = HealthMax;
        }


        public override bool Die()
        {
            // A false result leaves the enemy alive, so a later update can try again.
            if(isGrabbing)
                return false;
            if (CheckScreenBounds())
                //Not allowed to die when off screen
                return false;
            MessagePasser.Send(new Message((int)Msgs.enemyDied, this, this));
            // Every death sends enemyDied; basicEnemyDied is skipped for the pMoose variants and
            // waterRings.
            if (Art != ObjectArt.pMoose && Art != ObjectArt.lowPMoose && Art != ObjectArt.fastPMoose && Art != ObjectArt.waterRings)
                MessagePasser.Send(new Message((int)Msgs.basicEnemyDied, this, this));

            Alive = false;

            death.StartDying(Position, Velocity);

            return true;
        }
        /// <summary>
        /// Behaviours, baubles and the three parts are deep-cloned, so the copy shares none of
        /// them; HealthMax is passed as health, so the clone starts full, and the constructor's
        /// Init subscribes it.
        /// </summary>
        public override IAttribute CloneDeep()
        {
            List<Behaviours.IBehaviour> tempBehaviours = new List<Behaviours.IBehaviour>(behaviours.Count);
            behaviours.ForEach(be => tempBehaviours.Add((Behaviours.IBehaviour)be.CloneDeep()));
            List<Baubles.IBauble> tempBaubles = new List<Baubles.IBauble>(baubles.Count);
            baubles.ForEach(ba => tempBaubles.Add((Baubles.IBauble)ba.CloneDeep()));
            return new Enemy(Art, Position, Size, Tint, Scale, Depth, Luminous, GlowSize, HealthMax,
                MaxVelocity, AccVelocity, DecVelocity, DeathTint, poisoned, Damage, Pushback, KnockbackDec, (IDeath)death.CloneDeep(),
                (IHunt)hunt.CloneDeep(), (ITarget)target.CloneDeep(), tempBehaviours, tempBaubles, Alive,
                Velocity, CloneAnimations(), null);
        }

        protected override void CollPoisonBubble(Sprite s)
        {
            base.CollPoisonBubble(s);
            // Poison bubbles heal jelly and pJelly and hurt moose, fastMoose and frog by the
            // bubble's HealAmount; other arts, listed or not, get only the base handling. s must
            // be a Bubble.
            switch (Art)
            {
                case ObjectArt.jelly:
                    HealthIncrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.pJelly:
                    HealthIncrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.moose:
                    HealthDecrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.fastMoose:
                    HealthDecrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.frog:
                    HealthDecrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.pMoose:
                case ObjectArt.lowPMoose:
                case ObjectArt.lowFrog:
                case ObjectArt.fastPMoose:
                case ObjectArt.jellyLeg:
                case ObjectArt.lowfrog:
                case ObjectArt.bossJelly:
                    break;
            }
        }

        protected override void CollPoisonBubbleBig(Sprite s)
        {
            base.CollPoisonBubbleBig(s);
            // Same table as CollPoisonBubble, for the big bubble.
            switch (Art)
            {
                case ObjectArt.jelly:
                    HealthIncrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.pJelly:
                    HealthIncrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.moose:
                    HealthDecrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.fastMoose:
                    HealthDecrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.frog:
                    HealthDecrease(((Bubble)s).HealAmount);
                    break;
                case ObjectArt.pMoose:
                case ObjectArt.lowPMoose:
                case ObjectArt.lowFrog:
                case ObjectArt.fastPMoose:
                case ObjectArt.jellyLeg:
                case ObjectArt.lowfrog:
                case ObjectArt.bossJelly:
                    break;
            }
        }

        protected override void CollJelly(Sprite s)
        {
            base.CollJelly(s);
            // True lets jellies be pushed as well.
            GetPushbacked(s, true);
        }

        protected override void CollPJelly(Sprite s)
        {
            base.CollPJelly(s);
            GetPushbacked(s, true);
        }

        protected override void CollMoose(Sprite s)
        {
            if(!isGrabbing)
                base.CollMoose(s);
            // False leaves jellies in place; while grabbing, base handling is skipped but pushback
            // still runs.
            GetPushbacked(s, false);
        }

        protected override void CollPMoose(Sprite s)
        {
            if(isGrabbing)
                base.CollPMoose(s);
            else
                base.CollPMoose(s);
            GetPushbacked(s, false);
        }

        protected override void CollBoss(Sprite s)
        {
            base.CollBoss(s);
            // A living enemy that is not grabbing keeps its place against the boss; only dead or
            // grabbing ones are pushed.
            if (Alive && !isGrabbing)
                return;
            GetPushbacked(s, true);
        }

        /// <summary>
        /// Replaces Velocity with a push away from s at s's Pushback; s must be an Enemy or the
        /// cast throws.
        /// </summary>
        protected void GetPushbacked(Sprite s, bool evenJellies)
        {
            // The boss jelly and an enemy flagged isGrabbed are never pushed.
            if (Art == ObjectArt.bossJelly || isGrabbed)
                return;
            if ((Art == ObjectArt.jelly || Art == ObjectArt.pJelly) && !evenJellies)
                return;
            Velocity = Vector2.Zero;
            if (isGrabbing)
            {
                // Tripling the X offset bends a grabbing enemy's push sideways: offset (10, 10)
                // becomes (30, 10), normalized to about (0.95, 0.32).
                Vector2 buildingPos = new Vector2((Position.X - s.Position.X) * 3, (Position.Y - s.Position.Y));
                modVelocity = Vector2.Normalize(buildingPos) * ((Enemy)s).Pushback;
                return;
            }
            modVelocity = Vector2.Normalize(Position - s.Position) * ((Enemy)s).Pushback;
            return;
        }

        public override void Receive(MessageMachine.Message msg)
        {
            // Parts see the message before the switch below acts on it.
            SendMsgToAllParts(msg);
            switch ((Msgs)msg.msgType)
            {
                case Msgs.bossStart:
                    // Kills the enemy directly, bypassing Die, so no death messages are sent and
                    // death.StartDying is not called.
                    Alive = false;
                    Health = 0;
                    break;
                case Msgs.turnToJelly:
                    break;
                case Msgs.turnToPJelly:
                    break;
            }
        }

        protected override void SendMsgToAllParts(Message msg)
        {
            // The sender is set on the message object itself, so anything reading it afterwards
            // sees this enemy as sender.
            msg.sender = this;
            base.SendMsgToAllParts(msg);
            death.Receive(msg);
            hunt.Receive(msg);
            target.Receive(msg);
        }
    }
}
