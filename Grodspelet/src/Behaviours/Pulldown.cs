/*
 * Lets an enemy grab a frog or the player on contact and drag it downward. Receive starts a grab
 * when a collision message passes its checks, or marks a health-bubble hit. Update, run each frame
 * with the grabbing sprite, then does one of three things: frees the victim after a bubble hit,
 * drags it along at pulldownVel, or, once the enemy is past the bottom of the screen (or the boss
 * floor in boss mode), waits DEATHTIME and kills it. The fields grappling, target, hitByBubble and
 * allHopeIsLost carry this state between the two methods, and grappleCDTimer blocks new grabs
 * after a grab ends.
 */
using System;
using Microsoft.Xna.Framework;
using Grodspelet.World;
using Grodspelet.Creatures;
using MessageMachine;
using SoundMachine;
using EasyConfig;

namespace Grodspelet.Behaviours
{
    public class Pulldown : IBehaviour, IAttribute, ISubscriber
    {
        public bool grappling { get; private set; }
        /// <summary>
        /// Length of the wait between reaching the bottom and the kill, counted down by the same
        /// elapsedTime values that Update receives.
        /// </summary>
        private const int DEATHTIME = 1000;

        private Boolean active = true;

        /// <summary>
        /// Sent as a sound variable: 1200 means far from death, and lower values are sent while a
        /// player is dragged toward the bottom.
        /// </summary>
        private VariableSetter distanceToDeath;

        /// <summary>
        /// The frog or player being held. It is set in Receive and is used by Update only while
        /// grappling is true.
        /// </summary>
        private MovableSprite target;

        private int grappleCooldown;
        private int grappleCDTimer;
        private int bubbleKnockback;
        private float pulldownVel;
        private bool allHopeIsLost;
        /// <summary>
        /// Counts down from DEATHTIME only while allHopeIsLost is true.
        /// </summary>
        private int deathTimer;

        private bool hitByBubble;

        private Message msgDistanceToDeath;

        public Pulldown(int grappleCooldown, int bubbleKnockback, float pulldownVel)
        {

            this.grappleCooldown = grappleCooldown;
            this.bubbleKnockback = bubbleKnockback;
            this.pulldownVel = pulldownVel;

            // This constructor calls Init. The parameterless one does not, so distanceToDeath
            // stays null until Init runs, and ResetDeathDistance depends on it.
            Init();
        }

        public Pulldown()
        {
        }

        public void Setup(SettingsGroup sg)
        {
            grappleCooldown = sg.Settings["Pulldown_iCooldown"].GetValueAsInt();
            bubbleKnockback = sg.Settings["Pulldown_iBubbleKnockback"].GetValueAsInt();
            pulldownVel = sg.Settings["Pulldown_fPulldownVel"].GetValueAsFloat();   
        }

        public void Init()
        {
            this.grappleCDTimer = 0;
            this.grappling = false;
            this.distanceToDeath = new VariableSetter("DeathProximity", 1200.0f);
            this.msgDistanceToDeath = new Message((int)Msgs.UpdateSound, distanceToDeath, this);
            // Sends the starting distance of 1200 at once, so the sound begins at the far value.
            this.ResetDeathDistance();
        }

        public void Update(int elapsedTime, MovableSprite s)
        {
            if (this.active) {
                // The cooldown counts down on every frame, whether or not a grab is in progress,
                // and is clamped at 0 because Receive tests for exactly 0.
                if (grappleCDTimer > 0) {
                    grappleCDTimer -= elapsedTime;
                    if (grappleCDTimer <= 0) {
                        grappleCDTimer = 0;
                    }
                }
                
                if (grappling) {
                    // A bubble hit only sets this flag in Receive. The release happens here, where
                    // the grabbing sprite s is at hand.
                    if (hitByBubble) {
                        grappling = false;
                        grappleCDTimer = grappleCooldown;
                        hitByBubble = false;
                        ((Enemy)s).isGrabbing = false;
                        target.isGrabbed = false;
                        s.SetNextAnimType(AnimationType.Damage);
                        //Do some additional logic depending on enemy type
                        if (target is Player)
                        {
                            // Freeing a player also stops the looped sound effect, pushes the
                            // player upward (negative Y) at its max speed and turns on
                            // invincibility. That invincibility makes collWithPlayer reject a new
                            // grab right away.
                            target.HealthIncrease(20000);
                            MessagePasser.Send(new Message((int)Msgs.UpdateSoundLoopedEffect, false, this));
                            ResetDeathDistance();
                            ((Player)target).boost.SetForce(new Vector2(0f, -target.MaxVelocity));
                            ((Player)target).invincibility.Active = true;
                            target.SetNextAnimType(AnimationType.Damage);
                        }
                        else
                        {
                            ((Frog)target).knocked = true;
                            ((Frog)target).knockTimer = ((Frog)target).knockTime;
                            ((Frog)target).justKnocked = true;
                            target.SetAnimation((int)Animations.knocked);
                        }
                        // The freed enemy sinks away downward at its own max speed.
                        s.Velocity = new Vector2(0, s.MaxVelocity);
                    }
                    else if (s.Position.Y > Grodspelet.ScreenBounds.Bottom + 100 || (GameState.bossMode && (s.Position.Y >= Grodspelet.ScreenBounds.Bottom - ObjectManager.boss.floorLevel && target.Alive)))
                    {
                        //Target outside bottom ScreenBounds the end pulldown happened, initiate deathtimer
                        if (!allHopeIsLost)
                        {
                            // On the first frame past the limit, the timer is only armed; the
                            // countdown starts on the next frame. For example, with elapsedTime
                            // 16, the kill follows 63 frames later.
                            ResetDeathDistance();
                            allHopeIsLost = true;
                            deathTimer = DEATHTIME;
                            if (GameState.bossMode)
                            {
                                // The boss whips toward the side of the x = 640 line on which the
                                // grab ended.
                                if (s.Position.X < 640f)
                                    ObjectManager.boss.WhipLeft();
                                else
                                    ObjectManager.boss.WhipRight();
                            }
                            else
                            {
                                MessagePasser.Send(new Message((int)Msgs.CameraShakeEvent, s, this));
                            }
                        }
                        else
                        {
                            deathTimer -= elapsedTime;
                            if (deathTimer <= 0)
                            {
                                // A fastMoose clone is spawned 1 unit below the grabbing enemy and
                                // added to the current wave.
                                Enemy jellyScum = (Enemy)ObjectManager.spriteDict[ObjectArt.fastMoose].sprite.CloneDeep();
                                jellyScum.Position = s.Position + new Vector2(0f, 1f);
                                jellyScum.Alive = true;
                                ObjectManager.currentWave.enemies.Add(jellyScum);
                                
                                MessagePasser.Send(new Message((int)Msgs.EnemyKilled, target, this));
                                s.SetNextAnimType(AnimationType.Paddle);
                                // The victim is moved above the top of the screen. Only a frog
                                // also gets Die(); a player is handled through the EnemyKilled
                                // message.
                                target.Position = new Vector2(640f, -300);
                                grappling = false;
                                grappleCDTimer = grappleCooldown;
                                if (target.Art == ObjectArt.frog)
                                    target.Die();
                                ((Enemy)s).isGrabbing = false;
                                target.isGrabbed = false;
                                allHopeIsLost = false;
                                if (GameState.bossMode)
                                {
                                    MessagePasser.Send(new Message((int)Msgs.CameraShakeEvent, s, this));
                                }
                            }
                        }
                    }
                    else {
                        //Victim is in the grasp of the steely claws of death. Capped velocities for x axis to not be too extreme.
                        float targetVelX = MathHelper.Clamp(target.Velocity.X, -2, 2);
                        if (target is Player)
                        {
                            // The distance still to fall is sent to the sound system, so the sound
                            // changes as the player nears the bottom.
                            distanceToDeath.value = Grodspelet.ScreenBounds.Bottom - s.Position.Y;
                            MessagePasser.Send(new Message((int)Msgs.UpdateSound, distanceToDeath, this));
                        }
                        target.Velocity = s.Velocity = new Vector2(targetVelX, pulldownVel);
                        // The victim is snapped onto the grabbing sprite each frame, so the two
                        // move as one.
                        target.Position = s.Position;
                        target.Angle = s.Angle; 
                        s.UpdateAnimation(elapsedTime);
                    }
                    
                }
            }
        }

        private void ResetDeathDistance()
        {
            this.distanceToDeath.value = 1200.0f;
            MessagePasser.Send(new Message((int)Msgs.UpdateSound, distanceToDeath, this));
        }

        public void Receive(Message msg)
        {
            switch ((Msgs)msg.msgType) {

                case Msgs.collWithFrog:
                    // A sender with lockPosition set, as HeadSteal sets during a steal, cannot
                    // start a grab.
                    if (!grappling && ((Enemy)msg.sender).lockPosition == false) {
                        target = (MovableSprite)msg.extraInfo;

                        // Only a target whose Health is exactly 0 can be grabbed, and a frog that
                        // is already held or knocked is rejected. Unlike the player case, the
                        // cooldown is checked here, after target has been assigned.
                        if (target.Health != 0 || target.isGrabbed || grappleCDTimer != 0 || ((Frog)target).knocked)
                            break;
                        target.isGrabbed = true;
                        grappling = true;
                        ((Enemy)msg.sender).isGrabbing = true;
                        target.Position = ((Enemy)msg.sender).Position;
                        ((Enemy)msg.sender).Velocity = new Vector2(0, pulldownVel);
                        ((Enemy)msg.sender).SetNextAnimType(AnimationType.Pulldown);
                        target.SetNextAnimType(AnimationType.PulledDown);
                        // The message is sent with the grabbing enemy as its sender.
                        MessagePasser.Send(new Message((int)Msgs.FrogGrappled, null, msg.sender));
                        MessagePasser.Send(new Message((int)Msgs.SenseWeirdPlay));
                    }
                    break;

                case Msgs.collWithPlayer:
                    if (!grappling && grappleCDTimer == 0 && ((Enemy)msg.sender).lockPosition == false)
                    {
                        target = (MovableSprite)msg.extraInfo;
                        
                        // Only a target whose Health is exactly 0 can be grabbed; a player that is
                        // already held or invincible is rejected.
                        if (target.Health != 0 || target.isGrabbed || ((Player)target).invincibility.Active)
                            break;

                        target.isGrabbed = true;
                        grappling = true;
                        ((Enemy)msg.sender).isGrabbing = true;
                        target.Position = ((Enemy)msg.sender).Position;
                        ((Enemy)msg.sender).Velocity = new Vector2(0, pulldownVel);
                        ((Enemy)msg.sender).SetNextAnimType(AnimationType.Pulldown);
                        target.SetNextAnimType(AnimationType.PulledDown);
                        MessagePasser.Send(new Message((int)Msgs.PlayerGrappled, null, msg.sender));
                        MessagePasser.Send(new Message((int)Msgs.SenseWeirdPlay));
                    }
                    break;

                case Msgs.collWithHealthBubble:
                    // A bubble hit matters only during a grab; otherwise it is ignored.
                    if (grappling)
                    {
                        //Knock target away somewhere in Update()
                        hitByBubble = true;
                    }
                    break;

                case Msgs.restartWave:
                    // The reset runs only when the message's extraInfo is true. It clears the grab
                    // state and the death wait, and sends the far distance again.
                    if ((bool)msg.extraInfo)
                    {
                        this.grappling = false;
                        this.hitByBubble = false;
                        this.allHopeIsLost = false;
                        ResetDeathDistance();
                    }
                    break;
            }
        }

        public IAttribute CloneDeep()
        {
            // The clone gets the same three settings through the constructor that calls Init, so
            // its timers and flags start fresh.
            return new Pulldown(this.grappleCooldown, this.bubbleKnockback, this.pulldownVel);
        }
    }
}
