/*
 * Grapples a frog or the player on collision and turns the held target toward a goal angle while
 * both gain health. It then either kills the player or removes the frog and enemy and spawns a new
 * enemy. Receive arms a grapple from collision messages and records bubble hits. Update runs the
 * cooldown, applies pending bubble damage, which breaks any grapple, and then advances grappling,
 * isConverting, doConvert and finished. Ending a player grapple resets the broadcast death
 * proximity to 1200 and clears the static playerIsGrappled flag.
 */
using System;
using Grodspelet.Creatures;
using MessageMachine;
using Microsoft.Xna.Framework;
using Grodspelet.World;
using SoundMachine;

namespace Grodspelet.Behaviours
{
    /// <summary>
    /// An enemy that can grapple onto a frog, transform it and spawn infectious enemies behind.
    /// </summary>
    public class Convert : IBehaviour, ISubscriber, IAttribute
    {
        /// <summary>
        /// Only Receive leaves neutral, and finished is terminal: Update does nothing further for
        /// it.
        /// </summary>
        private enum State
        {
            neutral,
            grappling,
            isConverting,
            doConvert,
            finished
        }

        State state;
        /// <summary>
        /// Set by activateBehaviours messages from other senders; while false, Update only applies
        /// pushback.
        /// </summary>
        bool active = true;


        int drainHealth;
        MovableSprite target;
        /// <summary>
        /// Message payload whose value is broadcast as death proximity; it is created in Init, so
        /// Init must run before anything sets it.
        /// </summary>
        VariableSetter distanceToDeath;
        /// <summary>
        /// Added to pushbackVel on each inactive update, so an upward push shrinks by 1 per update.
        /// </summary>
        Vector2 pushbackDec = new Vector2(0, 1);


        int grappleCooldown, grappleCDTimer;
        int healthDamage;
        float poisonMovementSlowdown;
        bool beingPushedBack;
        Vector2 pushbackVel;
        float conversionAngle;
        float conversionSpeed;
        float conversionAngleGoal;
        float targetsMaxSpeed;
        Vector2 dislocation;
        int targetHealth;
        float xpos;
        /// <summary>
        /// Static and shared by every instance, so no second enemy can grapple the player while one
        /// holds it.
        /// </summary>
        static bool playerIsGrappled;
        bool killingPlayer;

        public Convert(int drainHealth, float movementSlowdown, int grappleCooldown, float conversionSpeed, float conversionAngleGoal, float targetsMaxSpeed, Vector2 dislocation)
        {
            this.drainHealth = drainHealth;
            poisonMovementSlowdown = movementSlowdown;
            this.grappleCooldown = grappleCooldown;
            this.conversionSpeed = conversionSpeed;
            this.conversionAngleGoal = conversionAngleGoal;
            this.targetsMaxSpeed = targetsMaxSpeed;
            this.dislocation = dislocation;
            Init();
        }

        /// <summary>
        /// Leaves every field at its default; Setup then fills the configuration, and Init still
        /// has to run to reset state, subscribe and create distanceToDeath.
        /// </summary>
        public Convert() { }

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            drainHealth = sg.Settings["Convert_iHealing"].GetValueAsInt();
            poisonMovementSlowdown = sg.Settings["Convert_fMovementSlowdown"].GetValueAsFloat();
            grappleCooldown = sg.Settings["Convert_iCooldown"].GetValueAsInt();
            conversionSpeed = sg.Settings["Convert_fConversionSpeed"].GetValueAsFloat();
            conversionAngleGoal = sg.Settings["Convert_fConversionAngleGoal"].GetValueAsFloat();
            targetsMaxSpeed = sg.Settings["Convert_fTargetsMaxSpeed"].GetValueAsFloat();
            dislocation = new Vector2(sg.Settings["Convert_fDislocationX"].GetValueAsFloat(), sg.Settings["Convert_fDislocationY"].GetValueAsFloat());
        }


        public void Init()
        {
            state = State.neutral;
            conversionAngle = 0;
            healthDamage = 0;
            // Starts on cooldown, so a fresh enemy cannot grapple until grappleCooldown of elapsed
            // time has passed.
            grappleCDTimer = grappleCooldown;
            beingPushedBack = false;
            killingPlayer = false;

            MessagePasser.Subscribe((int)Msgs.activateBehaviours, this);
            distanceToDeath = new VariableSetter("DeathProximity", 1200);
        }

        public void Update(int elapsedTime, MovableSprite s)
        {
            if (active)
            {
                xpos = s.Position.X;

                // Every cooldown update ends here, including the one that reaches zero, so bubble
                // damage and the state machine wait until the timer is 0.
                if (grappleCDTimer > 0)
                {
                    grappleCDTimer -= elapsedTime;
                    if (grappleCDTimer <= 0)
                        grappleCDTimer = 0;
                    return;
                }

                // healthDamage comes from a health bubble hit in Receive; applying it first breaks
                // any grapple before the damage lands.
                if (healthDamage != 0)
                {
                    if (state == State.grappling)
                    {
                        state = State.neutral;
                        ((Enemy)s).isGrabbing = false;
                        target.lockPosition = false;
                        target.SetNextAnimType(AnimationType.Damage);
                        // Releasing the player resets proximity to 1200, clears the shared flag,
                        // boosts the player upward, turns on invincibility and removes the poison.
                        if (target is Player)
                        {
                            distanceToDeath.value = 1200;
                            MessagePasser.Send(new Message((int)Msgs.distanceToDeath, distanceToDeath, this));
                            playerIsGrappled = false;
                            ((Player)target).boost.SetForce(new Vector2(0, -target.MaxVelocity));
                            ((Player)target).invincibility.Active = true;
                            MessagePasser.Send(new Message((int)Msgs.collidingWithEnemy, false, this));
                            ((Player)target).poisoned.Deactivate(target);
                        }
                        target.isGrabbed = false;
                        target.HealthDecrease(20000);

                        MessagePasser.Send(new Message((int)Msgs.removePropTongue, true, this, this));

                        // Upward push at the enemy's max speed; the else branch below applies it,
                        // and only while active is false.
                        pushbackVel = new Vector2(0, -s.MaxVelocity);
                        beingPushedBack = true;
                    }
                    else
                        s.Velocity = Vector2.Zero;

                    if (s.HealthDecrease(healthDamage))
                        s.Die();

                    healthDamage = 0;
                    // Every bubble hit restarts the cooldown, so a released enemy cannot grapple
                    // again at once.
                    grappleCDTimer = grappleCooldown;

                    s.SetNextAnimType(AnimationType.Damage);
                }

                // neutral has no case here; it only changes through Receive.
                switch (state)
                {
                    case State.finished: break;
                    case State.grappling: UpdateGrappling(elapsedTime, s); break;
                    case State.isConverting: UpdateIsConverting(elapsedTime, s); break;
                    case State.doConvert: UpdateDoConvert(elapsedTime, s); break;
                }
            }
            else
            {
                if (beingPushedBack)
                {
                    // Example with MaxVelocity 5: the y velocity goes -4, -3, -2, -1 and then 0,
                    // where the length is below 1 and the push stops.
                    s.Velocity = pushbackVel += pushbackDec;

                    if(pushbackVel.Length() < pushbackDec.Length())
                        beingPushedBack = false;
                }
            }
        }

        private void UpdateGrappling(int elapsedTime, MovableSprite s)
        {
            // Targets whose Art is frog turn at full speed, all others at half. With
            // conversionSpeed 0.001, 16 per update and a goal of pi, a frog takes about 197
            // updates and the player about 393.
            if (target.Art == ObjectArt.frog)
                conversionAngle += conversionSpeed * elapsedTime;
            else
                conversionAngle += conversionSpeed / 2f * elapsedTime;

            s.UpdateAnimation(elapsedTime);

            if (conversionAngle >= conversionAngleGoal)
            {
                // Reaching the goal runs UpdateIsConverting in the same update, so the target
                // snaps to the goal angle at once.
                state = State.isConverting;

                MessagePasser.Send(new Message((int)Msgs.conversionFinished, null, this));
                target.SetNextAnimType(AnimationType.ConversionFinished);

                UpdateIsConverting(elapsedTime, s);
                return;
            }

            // Each axis is clamped on its own, and enemy and target get the same velocity so they
            // move as one.
            float velX = MathHelper.Clamp(target.Velocity.X, -targetsMaxSpeed, targetsMaxSpeed);
            float velY = MathHelper.Clamp(target.Velocity.Y, -targetsMaxSpeed, targetsMaxSpeed);

            s.Velocity = target.Velocity = new Vector2(velX, velY);

            if (target is Player)
            {
                // Falls linearly from 600 + goal*600/pi at angle 0 down to 600 at the goal; with a
                // goal of pi it starts at 1200, and halfway gives 900.
                distanceToDeath.value = 600 + (conversionAngleGoal - conversionAngle) * 600 / MathHelper.Pi;
                MessagePasser.Send(new Message((int)Msgs.distanceToDeath, distanceToDeath, this));
            }

            // The target is pinned at the enemy's position plus dislocation and turned to the
            // current conversion angle.
            target.Position = s.Position + dislocation;
            target.Angle = conversionAngle;
            // Both bodies gain drainHealth on every grappling update.
            target.HealthIncrease(drainHealth);
            s.HealthIncrease(drainHealth);

            s.Angle = 0;
        }

        /// <summary>
        /// Keeps the enemy stopped and the target at the goal angle until the target's
        /// ConversionFinished2 animation reaches its last frame.
        /// </summary>
        private void UpdateIsConverting(int elapsedTime, MovableSprite s)
        {
            s.Velocity = Vector2.Zero;
            target.Position = s.Position + dislocation;
            target.Angle = conversionAngleGoal;

            s.Angle = 0;

            if (target.LastAnimationFrame && target.CurrentAnimationType == AnimationType.ConversionFinished2)
                state = State.doConvert;
        }

        private void UpdateDoConvert(int elapsedTime, MovableSprite s)
        {
            // Set first so the conversion runs only once.
            state = State.finished;
            // A converted player is killed, and nothing is spawned or unregistered.
            if (target is Player)
            {
                distanceToDeath.value = 1200;
                MessagePasser.Send(new Message((int)Msgs.distanceToDeath, distanceToDeath, this));
                playerIsGrappled = false;
                target.Die();
                return;
            }
            else
            {
                // A converted frog is replaced by a clone of the fastPMoose template, added to the
                // current wave with this enemy's tint and an x speed of 1 toward the frog's side
                // (0 if both share the same x).
                Enemy spawn = (Enemy)ObjectManager.spriteDict[ObjectArt.fastPMoose].sprite.CloneDeep();
                spawn.Position = s.Position;
                spawn.Velocity = new Vector2(Math.Sign(target.Position.X - s.Position.X), 0);
                spawn.Tint = s.Tint;
                spawn.Alive = true;

                ObjectManager.currentWave.enemies.Add(spawn);
            }
            // Both the enemy and the frog are removed from play.
            MessagePasser.Send(new Message((int)Msgs.unregisterEnemy, s, this));
            MessagePasser.Send(new Message((int)Msgs.unregisterEnemy, target, this));
        }

        public void Receive(Message msg)
        {
            switch ((Msgs)msg.msgType)
            {
                case Msgs.restartWave:
                    // Only a restart flagged true clears the shared grapple flag and resets
                    // proximity.
                    if ((bool)msg.extraInfo)
                    {
                        playerIsGrappled = false;
                        killingPlayer = false;
                        distanceToDeath.value = 1200;
                        MessagePasser.Send(new Message((int)Msgs.distanceToDeath, distanceToDeath, this));
                    }
                    break;
                case Msgs.activateBehaviours:
                    // Ignores its own broadcasts.
                    if (msg.sender != this)
                        active = (bool)msg.extraInfo;
                    break;
                case Msgs.collWithPlayer:
                    // A grapple needs the cooldown at 0, the neutral state, no enemy holding the
                    // player and an unlocked sender. target is set before the alive check, so a
                    // dead player leaves target assigned while the state stays neutral.
                    if (grappleCDTimer == 0 && state == State.neutral && !playerIsGrappled && !((Enemy)msg.sender).lockPosition)
                    {
                        target = (Player)msg.extraInfo;

                        if (!target.Alive)
                            return;

                        ((Enemy)msg.sender).isGrabbing = true;
                        state = State.grappling;
                        target.isGrabbed = true;

                        playerIsGrappled = true;

                        target.SetNextAnimType(AnimationType.ConversionStart);
                        target.lockPosition = true;
                        // Multiplies the stored horizontal offset by the sign of the enemy's x,
                        // recorded in Update, minus the target's x, choosing which side the target
                        // is held on.
                        dislocation.X *= Math.Sign(xpos - target.Position.X);

                        if (!target.poisoned.Active)
                            target.poisoned.Activate(int.MaxValue, drainHealth, poisonMovementSlowdown, target);

                        MessagePasser.Send(new Message((int)Msgs.removePropTongue,
                            false, this, this));

                        ((Enemy)msg.sender).SetNextAnimType(AnimationType.Grapple);

                        target.Angle = conversionAngle = 0;
                        MessagePasser.Send(new Message((int)Msgs.playSound));
                    }
                    break;
                case Msgs.collWithHealthBubble:
                    // Bubble hits count only while neutral or grappling; during and after
                    // conversion they are ignored.
                    if (state != State.grappling && state != State.neutral)
                        break;
                    // The bubble's heal amount becomes damage to this enemy and is applied on the
                    // next Update that is off cooldown.
                    healthDamage = ((Bubble)msg.extraInfo).HealAmount;
                    break;
                case Msgs.collWithFrog:
                    // Frog grapples ignore the shared player flag, but a frog that is already
                    // grabbed or paralyzed is skipped.
                    if (grappleCDTimer == 0 && state == State.neutral && !((Enemy)msg.sender).lockPosition)
                    {
                        target = (Frog)msg.extraInfo;

                        if (!target.isGrabbed)
                        {
                            if (((Frog)target).paralyzed)
                                break;

                            ((Enemy)msg.sender).isGrabbing = true;
                            state = State.grappling;
                            target.isGrabbed = true;
                            target.SetNextAnimType(AnimationType.ConversionStart);
                            target.lockPosition = true;
                            dislocation.X *= Math.Sign(xpos - target.Position.X);

                            MessagePasser.Send(new Message((int)Msgs.removePropTongue,
                                false, this, this));

                            ((Enemy)msg.sender).SetNextAnimType(AnimationType.Grapple);
                            ((Enemy)msg.sender).SetNextAnimType(AnimationType.Grapple);

                            target.Angle = conversionAngle = 0;
                            MessagePasser.Send(new Message((int)Msgs.playSound));
                        }
                    }
                    break;
            }
        }

        public IAttribute CloneDeep()
        {
            // Copies configuration only; the constructor calls Init, so the clone starts neutral,
            // on cooldown and subscribed.
            return new Convert(drainHealth, poisonMovementSlowdown, grappleCooldown, conversionSpeed, conversionAngleGoal, targetsMaxSpeed, dislocation);
        }
    }
}
