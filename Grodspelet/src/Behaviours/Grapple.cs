/*
 * Lets an enemy latch onto the player or a frog, carry it downward and trade health with it.
 * Receive turns collision and wave messages into flags and fields (grappling, target,
 * healthDamage), and Update, called each frame with the owning sprite, acts on them. A
 * health-bubble hit breaks the hold and knocks the grappler upward. A held target at zero health
 * is dragged below a kill line and, after DEATHTIME, both are removed and a cloned enemy appears.
 * The static playerIsGrappled flag is shared by every instance, and Init must run before use
 * because it subscribes to restartWave and creates the sound setters.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MessageMachine;
using Grodspelet.Creatures;
using Grodspelet.World;

namespace Grodspelet.Behaviours
{
    class Grapple : IBehaviour, IAttribute, ISubscriber
    {
        /// <summary>
        /// Delay between reaching the kill line and removing grappler and target, counted down in
        /// deathTimer in the same units as elapsedTime.
        /// </summary>
        private const int DEATHTIME = 1000;
        public bool grappling { get; private set; }
        /// <summary>
        /// Added to the target when it is released, to the grappler each frame while the target
        /// still has health, and passed to the player's poison.
        /// </summary>
        private int drainHealth;
        private MovableSprite target;
        private bool active = true;
        /// <summary>
        /// Sound parameter fed the grappler's distance to the screen bottom while it holds the
        /// player; 1200 is the idle value.
        /// </summary>
        private SoundMachine.VariableSetter distanceToDeath;
        private SoundMachine.VariableSetter grappleRPC;

        private int grappleCooldown;
        /// <summary>
        /// Counts down to zero and is clamped there, because a new grab is accepted only when it
        /// equals exactly zero.
        /// </summary>
        private int grappleCDTimer;

        /// <summary>
        /// Nonzero means a health bubble hit this enemy; Update applies it once and then clears it.
        /// </summary>
        private int healthDamage;
        private int bubbleKnockback;
        /// <summary>
        /// Set on the first frame past the kill line, so the conversion message and timer start
        /// happen only once per hold.
        /// </summary>
        private bool allHopeIsLost;
        private int deathTimer;
        private float poisonMovementSlowdown;

        private bool beingPushedBack = false;
        private Vector2 pushbackVel;
        /// <summary>
        /// Added to pushbackVel each frame; with MaxVelocity 5 the velocity goes -4, -3, -2, -1, 0,
        /// and at length 0 (below 1) pushback ends.
        /// </summary>
        private Vector2 pushbackDec = new Vector2(0f, 1f);

        /// <summary>
        /// Static, so only one enemy can hold the player at a time, while frogs can be held by
        /// several grapplers.
        /// </summary>
        private static bool playerIsGrappled = false;

        #region Init Methods
        /// <summary>
        /// Used by CloneDeep; calling Init leaves the copy subscribed and with fresh runtime state.
        /// </summary>
        public Grapple(int drainHealth, float movementSlowdown, int grappleCooldown)
        {
            this.drainHealth = drainHealth;
            this.poisonMovementSlowdown = movementSlowdown;
            this.grappleCooldown = grappleCooldown;

            Init();
        }
        public Grapple()
        {

        }
        /// <summary>
        /// Only reads settings and does not call Init.
        /// </summary>
        public void Setup(EasyConfig.SettingsGroup sg)
        {
            drainHealth = sg.Settings["Grapple_iHealing"].GetValueAsInt();
            poisonMovementSlowdown = sg.Settings["Grapple_fMovementSlowdown"].GetValueAsFloat();
            grappleCooldown = sg.Settings["Grapple_iCooldown"].GetValueAsInt();
            bubbleKnockback = sg.Settings["Grapple_iBubbleKnockback"].GetValueAsInt();
        }
        public void Init()
        {
            healthDamage = 0;
            // Starting at the full cooldown means a new grappler cannot grab until grappleCooldown
            // has elapsed.
            grappleCDTimer = grappleCooldown;
            grappling = false;
            beingPushedBack = false;
            MessagePasser.Subscribe((int)Msgs.restartWave, this);
            distanceToDeath = new SoundMachine.VariableSetter("DeathProximity", 1200);
            grappleRPC = new SoundMachine.VariableSetter("grappleRPC", 1200);
        }
        public IAttribute CloneDeep()
        {
            return new Grapple(drainHealth, poisonMovementSlowdown, grappleCooldown);
        }
        #endregion

        public void Update(int elapsedTime, MovableSprite s)
        {
            if (active)
            {
                #region Decrease Cooldown
                if (grappleCDTimer > 0)
                {
                    grappleCDTimer -= elapsedTime;
                    if (grappleCDTimer <= 0)
                        grappleCDTimer = 0;
                }
                #endregion

                #region Handle Collisions
                // A bubble hit takes priority over holding and pushback in the same frame.
                if (healthDamage != 0)
                {
                    #region Coll W/ Grappled
                    if (grappling)
                    {
                        grappling = false;

                        ((Enemy)s).isGrabbing = false;
                        target.SetNextAnimType(AnimationType.Damage);

                        if (target is Player)
                        {
                            ResetDeathDistance();

                            playerIsGrappled = false;
                            ((Player)target).boost.SetForce(new Vector2(0f, -target.MaxVelocity));
                            ((Player)target).invincibility.Active = true;

                            MessagePasser.Send(new Message((int)Msgs.grappled, false, this));
                            ((Player)target).poisoned.Deactivate(target);
                        }

                        // The target is released and healed by drainHealth, then the grappler is
                        // knocked upward.
                        target.isGrabbed = false;
                        target.HealthIncrease(drainHealth);
                        MessagePasser.Send(new Message((int)Msgs.poisoned, true, this, this));
                        pushbackVel = new Vector2(0, -s.MaxVelocity);
                        beingPushedBack = true;
                    }
                    else
                        s.Velocity = Vector2.Zero;
                    #endregion
                    // HealthDecrease returning true means the grappler has no health left.
                    if (s.HealthDecrease(healthDamage))
                        s.Die();

                    healthDamage = 0;
                    // Restarting the cooldown stops the grappler from grabbing again right after a
                    // hit.
                    grappleCDTimer = grappleCooldown;
                    s.SetNextAnimType(AnimationType.Damage);
                }
                #endregion
                else if (grappling)
                {
                    // Target drained to zero: keep sinking together until the kill line, then
                    // convert.
                    if (target.Health == 0)
                    {
                        // Kill line is 100 pixels below the screen bottom, or in boss mode the
                        // boss floor level above the bottom while the target is alive.
                        if ((s.Position.Y > Grodspelet.ScreenBounds.Bottom + 100) || (GameState.bossMode && s.Position.Y >= Grodspelet.ScreenBounds.Bottom - ObjectManager.boss.floorLevel && target.Alive))
                        {
                            if (!allHopeIsLost)
                            {
                                MessagePasser.Send(new Message((int)Msgs.converted, s, this));
                                ResetDeathDistance();
                                allHopeIsLost = true;
                                deathTimer = DEATHTIME;
                                StopGrappleSound();
                                /// BOSS
                                if (GameState.bossMode)
                                {
                                    // Which whip the boss uses depends on which side of X = 640
                                    // the grappler is on.
                                    if (s.Position.X < 640f)
                                    {
                                        ObjectManager.boss.WhipLeft();
                                    }
                                    else
                                    {
                                        ObjectManager.boss.WhipRight();
                                    }
                                    target.SetNextAnimType(AnimationType.ConversionFinished);
                                }
                            }
                            else
                            {
                                deathTimer -= elapsedTime;
                                if (deathTimer <= 0)
                                {
                                    // On expiry a clone of the fastMoose sprite takes the
                                    // grappler's place in the current wave, both are sent die, and
                                    // the target is moved above the screen.
                                    Enemy enemy = ((Enemy)ObjectManager.spriteDict[ObjectArt.fastMoose].sprite.CloneDeep());
                                    enemy.Position = s.Position;
                                    enemy.Alive = true;
                                    ObjectManager.currentWave.enemies.Add(enemy);

                                    MessagePasser.Send(new Message((int)Msgs.die, s, this));
                                    MessagePasser.Send(new Message((int)Msgs.die, target, this));
                                    target.Position = new Vector2(640f, -300);
                                    grappling = false;
                                    if (target.Art == ObjectArt.Player)
                                    {

                                        playerIsGrappled = false;
                                        target.Die();
                                    }

                                    ((Enemy)s).isGrabbing = false;
                                    if (GameState.bossMode)
                                    {
                                        MessagePasser.Send(new Message((int)Msgs.converted, s, this));
                                    }

                                }
                            }
                        }
                        else
                        {
                            // Horizontal drift is the target's speed clamped to ±2 and the fall is
                            // a fixed 5 downward; sharing velocity and position keeps the pair
                            // moving as one.
                            float x = MathHelper.Clamp(target.Velocity.X, -2f, 2f);
                            float y = 5;

                            if (target is Player)
                            {
                                // Shrinks toward zero as the pair sinks toward the screen bottom.
                                distanceToDeath.value = Grodspelet.ScreenBounds.Bottom - s.Position.Y;
                                MessagePasser.Send(new Message((int)Msgs.changeSoundEventParameters, distanceToDeath, this));
                            }

                            target.Velocity = s.Velocity = new Vector2(x, y);
                            target.Position = s.Position;
                            target.Angle = s.Angle;
                            s.UpdateAnimation(elapsedTime);
                        }
                    }
                    else
                    {
                        // While the target still has health the grappler follows it and heals by
                        // drainHealth each frame.
                        s.Velocity = target.Velocity;
                        s.Position = new Vector2(target.Position.X, target.Position.Y);
                        s.Angle = target.Angle;
                        s.HealthIncrease(drainHealth);
                        s.UpdateAnimation(elapsedTime);
                    }

                }
                else if (beingPushedBack)
                {
                    s.Velocity = pushbackVel += pushbackDec;

                    if (pushbackVel.Length() < pushbackDec.Length())
                        beingPushedBack = false;
                }

            }
        }
        private void ResetDeathDistance()
        {
            // 1200 is the same value the setter is created with in Init.
            distanceToDeath.value = 1200;
            MessagePasser.Send(new Message((int)Msgs.changeSoundEventParameters, distanceToDeath, this));
        }
        private void StartGrappleSound()
        {
            // 1 while a grab is in progress, 0 once it stops.
            grappleRPC.value = 1f;
            MessagePasser.Send(new Message((int)Msgs.changeSoundEventParameters, grappleRPC, this));
        }
        private void StopGrappleSound()
        {
            grappleRPC.value = 0f;
            MessagePasser.Send(new Message((int)Msgs.changeSoundEventParameters, grappleRPC, this));
        }
        public void Receive(Message msg)
        {
            switch (msg.msgType)
            {
                case (int)Msgs.restartWave:
                    // Only a restart flagged true clears the hold and sound; target and cooldown
                    // are kept.
                    if ((bool)msg.extraInfo)
                    {
                        ResetDeathDistance();
                        StopGrappleSound();
                        playerIsGrappled = false;
                        beingPushedBack = grappling = allHopeIsLost = false;
                    }
                    break;
                case (int)Msgs.activateBehaviours:
                    // Ignores activateBehaviours messages it sent itself.
                    if (msg.sender != this)
                        active = (bool)msg.extraInfo;
                    break;
                case (int)Msgs.collWithPlayer:
                    // A player grab needs zero cooldown, no other grappler on the player, this one
                    // free, and an enemy not position-locked.
                    if (grappleCDTimer == 0 && !playerIsGrappled && !grappling && !((Enemy)msg.sender).lockPosition)
                    {
                        target = (Player)msg.extraInfo;

                        ((Enemy)msg.sender).isGrabbing = true;
                        grappling = true;
                        playerIsGrappled = true;

                        target.isGrabbed = true;

                        StartGrappleSound();

                        // Poison is given Int32.MaxValue duration and runs until Deactivate on
                        // release; an existing poison is left untouched.
                        if (!target.poisoned.Active)
                            target.poisoned.Activate(Int32.MaxValue, drainHealth, poisonMovementSlowdown, target);
                        MessagePasser.Send(new Message((int)Msgs.poisoned, false, this, this));
                        
                        ((Enemy)msg.sender).SetNextAnimType(AnimationType.Grapple);
                        target.SetNextAnimType(AnimationType.Grappled);

                        MessagePasser.Send(new Message((int)Msgs.playerGrabbed, null, msg.sender));
                    }
                    break;
                case (int)Msgs.collWithHealthBubble:
                    if (grappling)
                        StopGrappleSound();
                    // Stored for Update, which breaks the hold and applies the damage on the next
                    // frame.
                    healthDamage = ((Bubble)msg.extraInfo).HealAmount;
                    ((MovableSprite)msg.sender).SetNextAnimType(AnimationType.Damage);
                    break;
                case (int)Msgs.collWithFrog:
                    // Frog grabs ignore playerIsGrappled and start neither poison nor grapple
                    // sound.
                    if (grappleCDTimer == 0 && !grappling && !((Enemy)msg.sender).lockPosition)
                    {
                        target = (Frog)msg.extraInfo;

                        if (!target.isGrabbed)
                        {
                            // A knocked frog cannot be grabbed; the loop simply ends without
                            // grabbing.
                            if (((Frog)target).knocked)
                                break;

                            ((Enemy)msg.sender).isGrabbing = true;
                            target.isGrabbed = true;
                            grappling = true;

                            MessagePasser.Send(new Message((int)Msgs.poisoned, false, this, this));

                            ((Enemy)msg.sender).SetNextAnimType(AnimationType.Grapple);
                            target.SetNextAnimType(AnimationType.Grappled);

                            MessagePasser.Send(new Message((int)Msgs.frogGrappled, null, msg.sender));
                        }
                    }
                    break;
            }
        }


    }


}
