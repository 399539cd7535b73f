/*
 * The player-controlled creature turns keyboard, D-pad and left-stick messages into a direction
 * vector, moves with it each frame, and reacts to the water surface, collisions, death and the
 * ending ascent. Receive accumulates input in directions. Update then scales the speed cap from
 * that vector, reports the health ratio to the sound system, ticks the Rumble list and the
 * heartbeat, and runs the base update. Vibration is requested indirectly, through rumble and
 * rumbleTimer message pairs that the Rumble objects receive. lockedControl, aboveSurface and the
 * boost's velocity link the surface, knockback and control logic.
 */
using System;
using System.Collections.Generic;
using SoundMachine;
using MessageMachine;
using HelperMachine;
using Grodspelet.Baubles;
using Microsoft.Xna.Framework.Graphics;
using Grodspelet.Behaviours;
using Microsoft.Xna.Framework;
using EasyConfig;
using Grodspelet.Controllers;
using InputXMachine;
using Grodspelet.World;

namespace Grodspelet.Creatures
{
    class Player : MovableSprite, ISubscriber
    {
        /// <summary>
        /// Rumble controllers ticked from Update; Init fills the list with a single instance for
        /// PlayerIndex.One.
        /// </summary>
        public List<Rumble> rumbles;

        /// <summary>
        /// Summed input direction. Key messages add AccVelocity on press and remove it on release,
        /// while stick messages overwrite an axis outright.
        /// </summary>
        private Vector2 directions;
        /// <summary>
        /// MaxVelocity as it stood at Init. Update overwrites MaxVelocity every frame, so it
        /// rescales from this copy rather than from itself.
        /// </summary>
        int maxVelocityReal;
        /// <summary>
        /// True while the player is airborne after a fast upward exit from the water; only
        /// ReactToSurface sets and clears it.
        /// </summary>
        bool aboveSurface = false;

        public Boost boost;
        public Invincibility invincibility;

        /// <summary>
        /// Playback variable named "Damage" whose value Update sets to the health ratio each frame.
        /// msgHealthSound wraps it in a remapSound message that is built once and resent every
        /// frame.
        /// </summary>
        VariableSetter healthSoundVar;
        Message msgHealthSound;

        /// <summary>
        /// Heartbeat rumble. Whenever heartRumbleTimer runs out, it resets to 800 and fires one
        /// beat. Once fewer than beatLength (200) ms remain, a second beat fires. That gives beats
        /// roughly 600 ms and then 200 ms apart, but only while Health is below rumbleHealth.
        /// </summary>
        private const int HEARTRUMBLE_TIME = 800;
        int heartRumbleTimer;
        int beatLength = 200;
        int rumbleHealth = 30000;
        bool secondBeat;
        /// <summary>
        /// When true, Update skips input-driven movement. It is set while jumping above the water,
        /// on death and after the boss dies.
        /// </summary>
        public bool lockedControl = false;

        /// <summary>
        /// Camera movement stored by the previous UpdateEnding call. It is divided by .02, which
        /// multiplies it by 50, and added to the velocity.
        /// </summary>
        private Vector2 cMove = Vector2.Zero;
        /// <summary>
        /// One-shot flags for the ending: hitSurface makes the surfacing block run once, and
        /// hitTargetPosition ends the steering toward the target point.
        /// </summary>
        bool hitSurface = false;
        bool hitTargetPosition = false;

        const int RING_TIME = 800;
        /// <summary>
        /// Countdown between surface bubbles while floating. When the player leaves the surface it
        /// is set to -1, so the first frame back at the surface spawns a bubble at once.
        /// </summary>
        int ringTimer = RING_TIME;

        public bool AboveSurfaceTest
        {
            get
            {
                // Smaller Y is higher on screen, so this is true at or above the water line.
                return Position.Y <= Sprite.SurfacePos;
            }
        }

        public Player(ObjectArt art, Vector2 position, float size, Color tint, float scale, float depth, bool luminous, float glowSize, int health, int maxVelocity, float accVelocity, float decVelocity, Color deathTint, Poisoned poisoned, Boost boost, Invincibility invincibility, List<IBehaviour> behaviours, List<IBauble> baubles, bool alive, Vector2 velocity, Dictionary<AnimationType, Dictionary<AnimationDir, AnimationXMachine.Animation>> animations, Dictionary<AnimationType, AnimationType> animSequences)
            : base(art, position, size, tint, scale, depth, luminous, glowSize, health, maxVelocity, accVelocity, decVelocity, deathTint, poisoned, behaviours, baubles, alive, velocity, animations, animSequences)
        {
            // boost and invincibility must be assigned before Init, because Init adds them to
            // behaviours.
            this.boost = boost;
            this.invincibility = invincibility;
            Init();
        }
        /// <summary>
        /// Leaves boost and invincibility unset; Setup builds them from a settings group.
        /// </summary>
        public Player() { }

        public override void Setup(SettingsGroup sg)
        {
            base.Setup(sg);
            // Boost and Invincibility are built from fixed setting keys. Init adds these objects
            // to behaviours, so it needs to run after this for them to be included.
            boost = new Boost(sg.Settings["Boost_fAcc"].GetValueAsFloat(), sg.Settings["Boost_fDec"].GetValueAsFloat(), sg.Settings["Boost_iMax"].GetValueAsInt(), sg.Settings["Boost_iFreq"].GetValueAsInt());
            invincibility = new Invincibility(sg.Settings["Invincibility_iDuration"].GetValueAsInt(), sg.Settings["Invincibility_iBubbleFreq"].GetValueAsInt());
        }

        public override void Init()
        {
            base.Init();
            behaviours.Add(boost);

            heartRumbleTimer = HEARTRUMBLE_TIME;

            behaviours.Add(invincibility);

            directions = Vector2.Zero;

            modVelocity = Vector2.Zero;

            // Captures the configured cap before Update starts rescaling MaxVelocity.
            maxVelocityReal = MaxVelocity;

            healthSoundVar = new VariableSetter("Damage", 1f);
            msgHealthSound = new Message((int)SoundMsgs.remapSound, healthSoundVar, this);

            #region Keyboard
            // Arrow keys and WASD send the same four messages. Holding Left and A together
            // therefore subtracts AccVelocity twice from directions.X.
            InputWin.AddKey(Microsoft.Xna.Framework.Input.Keys.Left, (int)Msgs.keyLeft, this);
            InputWin.AddKey(Microsoft.Xna.Framework.Input.Keys.Right, (int)Msgs.keyRight, this);
            InputWin.AddKey(Microsoft.Xna.Framework.Input.Keys.Up, (int)Msgs.keyUp, this);
            InputWin.AddKey(Microsoft.Xna.Framework.Input.Keys.Down, (int)Msgs.keyDown, this);

            InputWin.AddKey(Microsoft.Xna.Framework.Input.Keys.A, (int)Msgs.keyLeft, this);
            InputWin.AddKey(Microsoft.Xna.Framework.Input.Keys.D, (int)Msgs.keyRight, this);
            InputWin.AddKey(Microsoft.Xna.Framework.Input.Keys.W, (int)Msgs.keyUp, this);
            InputWin.AddKey(Microsoft.Xna.Framework.Input.Keys.S, (int)Msgs.keyDown, this);

            InputWin.AddKey(Microsoft.Xna.Framework.Input.Keys.Space, (int)Msgs.keySpace, this);
            #endregion
            #region 360
            // The D-pad uses the same messages as the keys. The left stick is not mapped as a
            // button; its axis messages are subscribed directly below.
            Input360.AddPadButton(Microsoft.Xna.Framework.Input.Buttons.DPadLeft, (int)Msgs.keyLeft, this);
            Input360.AddPadButton(Microsoft.Xna.Framework.Input.Buttons.DPadRight, (int)Msgs.keyRight, this);
            Input360.AddPadButton(Microsoft.Xna.Framework.Input.Buttons.DPadUp, (int)Msgs.keyUp, this);
            Input360.AddPadButton(Microsoft.Xna.Framework.Input.Buttons.DPadDown, (int)Msgs.keyDown, this);
            MessagePasser.Subscribe((int)Msgs.leftStickX, this);
            MessagePasser.Subscribe((int)Msgs.leftStickY, this);

            // Five pad buttons all send keySpace, the same message as the keyboard Space key.
            Input360.AddPadButton(Microsoft.Xna.Framework.Input.Buttons.A, (int)Msgs.keySpace, this);
            Input360.AddPadButton(Microsoft.Xna.Framework.Input.Buttons.LeftShoulder, (int)Msgs.keySpace, this);
            Input360.AddPadButton(Microsoft.Xna.Framework.Input.Buttons.LeftTrigger, (int)Msgs.keySpace, this);
            Input360.AddPadButton(Microsoft.Xna.Framework.Input.Buttons.RightShoulder, (int)Msgs.keySpace, this);
            Input360.AddPadButton(Microsoft.Xna.Framework.Input.Buttons.RightTrigger, (int)Msgs.keySpace, this);
            #endregion

            MessagePasser.Subscribe((int)Msgs.bossDead, this);
            MessagePasser.Subscribe((int)Msgs.boosted, this);

            MessagePasser.Subscribe((int)Msgs.tutorialPostTutorial, this);
            MessagePasser.Subscribe((int)Msgs.tutorialNearEnd, this);
            MessagePasser.Subscribe((int)Msgs.startTutorial, this);
            MessagePasser.Subscribe((int)Msgs.playerReviveAndCatch, this);

            #region Animation Handling
            // Each key animation is followed by its value. Conversion and ConversionPart2 point at
            // each other, so that pair alternates.
            AnimationSequences.Add(AnimationType.Boost, AnimationType.Paddle);
            AnimationSequences.Add(AnimationType.Damage, AnimationType.Paddle);
            AnimationSequences.Add(AnimationType.TitleDive, AnimationType.Paddle);
            AnimationSequences.Add(AnimationType.ConversionStart, AnimationType.Conversion);
            AnimationSequences.Add(AnimationType.Conversion, AnimationType.ConversionPart2);
            AnimationSequences.Add(AnimationType.ConversionPart2, AnimationType.Conversion);
            AnimationSequences.Add(AnimationType.ConversionFinished, AnimationType.ConversionFinished2);
            AnimationSequences.Add(AnimationType.Breathe, AnimationType.Surface);
            #endregion

            // Created last, after every subscription above.
            rumbles = new List<Rumble>() { new Rumble(PlayerIndex.One) };
        }

        public override void Update(int elapsedTime)
        {
            if (!lockedControl)
            {
                // Example: maxVelocityReal 10 with a stick at half tilt (length 0.5) gives a cap
                // of 5. With no input the length is 0, the cap would be 0, and the next line
                // restores 10. Keyboard components are multiples of AccVelocity, so the length can
                // exceed 1 and lift the cap above maxVelocityReal.
                MaxVelocity = (int)(maxVelocityReal * directions.Length());
                if (MaxVelocity == 0) MaxVelocity = maxVelocityReal;

                // directions already holds multiples of AccVelocity from key input and is
                // multiplied by AccVelocity again here.
                Move(directions * AccVelocity);
            }

            // Ratio of current to maximum health; for example, 15000 of 30000 gives 0.5.
            healthSoundVar.value = (float)Health / (float)HealthMax;
            MessagePasser.Send(new Message((int)MessageMachine.SystemMessages.setPlaybackVariable, healthSoundVar, this));
            MessagePasser.Send(msgHealthSound);

            // Rumbles are ticked before this frame's grab rumble is sent below, so a message
            // posted now is counted down from the next frame.
            foreach (Rumble r in rumbles)
            {
                r.Update(elapsedTime);
            }

            base.Update(elapsedTime);

            HeartRumble(elapsedTime);

            // While grabbed and alive, a half-strength rumble with a 1 ms timer is renewed every
            // frame. It lapses within a frame or two of the grab ending.
            if (isGrabbed && Alive)
            {
                MessagePasser.Send(new Message((int)Msgs.rumble, 0.5f, this));
                MessagePasser.Send(new Message((int)Msgs.rumbleTimer, 1, this));
            }
        }

        private void HeartRumble(int elapsedTime)
        {
            // The heartbeat pauses while the player is dead and stops for good once the ascent
            // begins.
            if ((heartRumbleTimer != 0) && (Alive) && !GameState.ascentStarted)
            {
                heartRumbleTimer -= elapsedTime;
                if (heartRumbleTimer <= 0)
                {
                    secondBeat = true;
                    heartRumbleTimer = HEARTRUMBLE_TIME;
                    // rumbleHealth is compared against raw Health, so the first beat only vibrates
                    // below 30000.
                    if (Health < rumbleHealth)
                    {
                        MessagePasser.Send(new Message((int)Msgs.rumble, 0.3f, this));
                        MessagePasser.Send(new Message((int)Msgs.rumbleTimer, 500, this));
                    }
                }

                // secondBeat is set by the first beat and cleared here, so each 800 ms cycle gives
                // at most one second beat.
                if ((heartRumbleTimer < beatLength) && (secondBeat) && (Health < rumbleHealth))
                {
                    secondBeat = false;
                    MessagePasser.Send(new Message((int)Msgs.rumble, 0.3f, this));
                    MessagePasser.Send(new Message((int)Msgs.rumbleTimer, 500, this));
                }
            }
        }

        /// <summary>
        /// Ending movement. During the ascent, while below the surface, the player is steered
        /// toward a fixed point at speed 2 plus camera compensation until it comes within 20 px,
        /// and afterwards only follows the camera. On first reaching the surface it starts Breathe,
        /// refills health, releases the health locks and stops.
        /// </summary>
        public void UpdateEnding(int elapsedTime, Vector2 camMovement, ref bool ascentStarted)
        {
            //if player is aiming for the flower area, but is under the flower area, and the game hasn't begun to fade out
            if (ascentStarted && !AboveSurfaceTest && !GameState.ascentFinished)
            {
                if (!hitTargetPosition)
                {
                    Vector2 targetPosition = new Vector2(640, 500);

                    Vector2 diff = targetPosition - Position;

                    float speed = 2f;

                    int len = 20;
                    
                    // cMove still holds the camMovement from the previous call, because it is
                    // updated only after this line.
                    Velocity = (Vector2.Normalize(diff) * speed) + cMove / .02f;

                    // Health is refilled every frame of the approach, and health decrease is
                    // unlocked with it.
                    HealthIncrease(HealthMax);

                    MessagePasser.Send(new Message((int)Msgs.setLockHealthDecrease, false, this));
                    cMove = camMovement;

                    if (diff.Length() < len)
                    {
                        hitTargetPosition = true;
                    }
                }
                else
                {
                  // After reaching the target the player only drifts with the camera, again using
                  // the value stored on the last approach frame.
                  Velocity = cMove / .02f;
                }
            }
            else if (AboveSurfaceTest && !hitSurface)
            {
                hitSurface = true;
                SetNextAnimType(AnimationType.Breathe);

                HealthIncrease(HealthMax);
                MessagePasser.Send(new Message((int)Msgs.setLockHealthDecrease, false, this));
                // The setLockHealthIncrease message carries no payload.
                MessagePasser.Send(new Message((int)Msgs.setLockHealthIncrease, null, this));
                Velocity = Vector2.Zero;
            }
        }

        public override void UpdatePosition(int elapsedTime)
        {
            // Moves by Velocity plus modVelocity, the one-frame knockback set by collisions, and
            // then keeps the player inside the borders.
            base.UpdatePosition(elapsedTime, Velocity + modVelocity);
            ClampToBorders();
            // Surface handling runs only while the camera's Y lies strictly between 10 and 1500.
            if ((GameState.CamPosition.Y < 1500) && (GameState.CamPosition.Y > 10))
            {
                ReactToSurface(elapsedTime);
            }

            // Clearing modVelocity here means a knockback set by a collision is applied for just
            // one position update.
            modVelocity = Vector2.Zero;
        }

        protected void ReactToSurface(int elapsedTime)
        {
            // The water line moves at half the camera's speed. For example, a camera Y of 0 gives
            // 485, and a camera Y of 200 gives 385.
            Sprite.SurfacePos = (485 - (GameState.CamPosition.Y / 2));
            // A 2-pixel tolerance below the line counts as reaching the surface. Once the player
            // is airborne, this branch is skipped until aboveSurface is cleared.
            if (Position.Y <= Sprite.SurfacePos + 2 && !aboveSurface)
            {
                // Being at the surface refills health and turns off the wiggle shader every frame.
                HealthIncrease(HealthMax);
                MessagePasser.Send(new Message((int)Msgs.setShaderInactive, "BWiggle", this));

                if (ringTimer != 0)
                {
                    ringTimer -= elapsedTime;
                    if (ringTimer <= 0)
                    {
                        ringTimer = RING_TIME;

                        MessagePasser.Send(new Message((int)Msgs.spawnBubbleSurface, new Vector2(Position.X, Sprite.SurfacePos - 5), this));
                    }
                }

                // Y grows downward, so a boost velocity of -3 or more (not moving up quickly)
                // keeps the player floating. A faster upward boost falls through to the jump
                // branch.
                if (boost.vel.Y >= -3)
                {
                    Position.Y = Sprite.SurfacePos;

                    // modVelocity.X of zero means no collision knockback this frame. Only then are
                    // facing, animation and damping updated.
                    if (modVelocity.X == 0)
                    {
                        if (Velocity.X < 0) Mirror = SpriteEffects.FlipHorizontally;
                        else if (Velocity.X > 0) Mirror = SpriteEffects.None;

                        SetAnimation(AnimationType.Surface, AnimationDir.None);
                        // Halves horizontal speed each floating frame, so 8 becomes 4 and then 2.
                        Velocity /= new Vector2(2, 1);
                        Angle = 0;
                        lastVel = new Vector2(0, -1);
                    }
                    else
                    {
                        Mirror = SpriteEffects.None;
                    }

                    if (Velocity.Y > 0)
                    {
                        // Moving downward places the player 3 px under the line. That is beyond
                        // the 2 px tolerance, so the next frame takes the underwater branch and
                        // the Surface check below switches the animation to Paddle.
                        Position.Y = Sprite.SurfacePos + 3;
                    }

                    Velocity = new Vector2(Velocity.X, 0);
                }
                else
                {
                    // The jump locks control until ReactToSurface sees the player back under the
                    // line, and the gravity step below applies while airborne.
                    aboveSurface = true;
                    SetNextAnimType(AnimationType.Dolphin);
                    if (Velocity.X < 0) Mirror = SpriteEffects.FlipHorizontally;
                    else Mirror = SpriteEffects.None;

                    Velocity += modVelocity / 2;

                    lockedControl = true;
                    MessagePasser.Send(new Message((int)Msgs.setParticlePos, new Vector2(Position.X, Sprite.SurfacePos - 110), this));
                    MessagePasser.Send(new Message((int)Msgs.setParticleActive, "Background", this));

                }
            }
            else if (Position.Y > Sprite.SurfacePos)
            {
                MessagePasser.Send(new Message((int)Msgs.setShaderActive, "BWiggle", this));

                // Landing back in the water restores control, turns half the airborne velocity
                // into boost force, and stops the particle effect started by the jump.
                if (aboveSurface)
                {
                    aboveSurface = false;
                    SetNextAnimType(AnimationType.Paddle);
                    Mirror = SpriteEffects.None;
                    lockedControl = false;

                    boost.AddForce(Velocity / 2);
                    Velocity = Vector2.Zero;

                    MessagePasser.Send(new Message((int)Msgs.setParticlePos, new Vector2(Position.X, Sprite.SurfacePos - 110), this));
                    MessagePasser.Send(new Message((int)Msgs.setParticleInactive, "Background", this));
                }
            }

            if (aboveSurface)
            {
                // Gravity while airborne: a 16 ms frame adds 0.8 downward.
                Velocity += new Vector2(0, elapsedTime * .05f);
                if (Position.Y == -200)
                {
                    Velocity += new Vector2(0, 1);
                }
            }

            // Leaving the water while the Surface animation plays switches back to Paddle and sets
            // ringTimer to -1 for the next surfacing.
            if (CurrentAnimationType == AnimationType.Surface && Position.Y > Sprite.SurfacePos)
            {
                SetNextAnimType(AnimationType.Paddle);
                Mirror = SpriteEffects.None;
                ringTimer = -1;
            }


        }
        /// <summary>
        /// A pending nextAnimType overrides the current animation. Paddle or Idle becomes NearDeath
        /// when Health is exactly 0. The pending type is then consumed so it applies once.
        /// </summary>
        protected override void DetermineAnimation()
        {
            AnimationType nextAnim = CurrentAnimationType;

            if (nextAnimType != AnimationType.None)
            {
                nextAnim = nextAnimType;
            }

            if (nextAnim == AnimationType.Paddle || nextAnim == AnimationType.Idle)
            {
                if (this.Health == 0)
                {
                    nextAnim = AnimationType.NearDeath;
                }
            }

            SetAnimation(nextAnim, FindAnimationDir());
            nextAnimType = AnimationType.None;

        }

        /// <summary>
        /// At zero or lower health, the Suffocate lock on health decrease is released and Paddle
        /// resumes before healing. The sprite is cast to Bubble for its HealAmount.
        /// </summary>
        protected override void CollHealthBubble(Sprite s)
        {
            if (Health <= 0)
            {
                MessagePasser.Send(new Message((int)Msgs.setLockHealthDecrease, false, this));
                SetNextAnimType(AnimationType.Paddle);
            }
            base.CollHealthBubble(s);
            HealthIncrease(((Bubble)s).HealAmount);
        }

        /// <summary>
        /// Same as the small bubble, but without the animation change.
        /// </summary>
        protected override void CollHealthBubbleBig(Sprite s)
        {
            if (Health <= 0)
            {
                MessagePasser.Send(new Message((int)Msgs.setLockHealthDecrease, false, this));
            }
            base.CollHealthBubbleBig(s);
            HealthIncrease(((Bubble)s).HealAmount);
        }

        protected override void CollPoisonBubble(Sprite s)
        {
            base.CollPoisonBubble(s);
            nextAnimType = AnimationType.Damage;
            // The hitting bubble is cast to BubblePoison and handed to poisoned along with the
            // player.
            poisoned.Activate((BubblePoison)s, this);
        }

        protected override void CollPoisonBubbleBig(Sprite s)
        {
            base.CollPoisonBubbleBig(s);
            nextAnimType = AnimationType.Damage;
            poisoned.Activate((BubblePoison)s, this);
        }

        protected override void CollMoose(Sprite s)
        {
            base.CollMoose(s);
            // The moose, leg and PMoose collisions all route through GetHit with the sprite cast
            // to Enemy.
            GetHit((Enemy)s);
        }

        protected override void CollLeg(Sprite s)
        {
            base.CollLeg(s);
            GetHit((Enemy)s);
        }

        protected override void CollPMoose(Sprite s)
        {
            base.CollPMoose(s);
            GetHit((Enemy)s);
        }

        protected override void CollBoss(Sprite s)
        {
            base.CollBoss(s);

            // The boss knocks the player back without damage, away from the boss plus the boss's
            // velocity. For example, a player at (100,0), a boss at (0,0), Pushback 5 and boss
            // velocity (1,0) give a force of (6,0). While grabbed, the same vector also goes to
            // modVelocity for one frame.
            boost.SetForce(Vector2.Normalize(Position - s.Position) * ((Enemy)s).Pushback + s.Velocity);
            if (isGrabbed)
            {
                modVelocity = Vector2.Normalize(Position - s.Position) * ((Enemy)s).Pushback + s.Velocity;
            }
        }

        /// <summary>
        /// Damage requires the player to be neither invincible nor grabbed, and is only dealt while
        /// Health is above 0. Each hit switches on invincibility, blinks, and requests a strong
        /// 2-second rumble. Knockback below is applied on every hit, even while invincible.
        /// </summary>
        private void GetHit(Enemy e)
        {
            if (!invincibility.Active && !isGrabbed)
            {
                if (Health > 0)
                {
                    invincibility.Active = true;
                    MessagePasser.Send(new Message((int)Msgs.blinkActivate, null, this));

                    HealthDecrease(e.Damage);
                    MessagePasser.Send(new Message((int)Msgs.rumble, 0.8f, this));
                    MessagePasser.Send(new Message((int)Msgs.rumbleTimer, 2000, this));
                }
                nextAnimType = AnimationType.Damage;

            }
            // Near the screen edge the player is pushed toward the centre at three times the
            // pushback instead of straight away from the enemy.
            if (CheckScreenBounds() && !GameState.BossIsDying)
            {
                boost.SetForce(Vector2.Normalize(new Vector2(Grodspelet.ScreenBounds.Width / 2, Grodspelet.ScreenBounds.Height / 2) - Position) * e.Pushback * 3 + e.Velocity);
            }
            else
            {
                // While grabbed, knockback goes to modVelocity, which lasts one position update,
                // instead of the boost.
                if (isGrabbed)
                {
                    modVelocity = Vector2.Normalize(Position - e.Position) * e.Pushback + e.Velocity;
                }
                else
                {
                    boost.SetForce(Vector2.Normalize(Position - e.Position) * e.Pushback + e.Velocity);
                }
            }
        }

        public override bool Suffocate()
        {
            // Locks health decrease and reports success. A later health-bubble pickup at zero
            // health releases the lock.
            MessagePasser.Send(new Message((int)Msgs.setLockHealthDecrease, true, this));
            return true;
        }

        public override bool Die()
        {
            // Death is refused once the boss is no longer alive, so the player cannot die after
            // the boss fight ends.
            if (!ObjectManager.boss.Alive)
            {
                return false;
            }

            nextAnimType = AnimationType.Death;
            lockedControl = true;
            Alive = false;
            MessagePasser.Send(new Message((int)Msgs.setHydroState, false, this));
            return true;
        }

        public override void Receive(Message msg)
        {
            // Every message is forwarded to the parts first, even the ones handled below.
            SendMsgToAllParts(msg);

            switch ((Msgs)msg.msgType)
            {
                case Msgs.leftStickX:
                    directions.X = (float)msg.extraInfo;
                    break;
                case Msgs.leftStickY:
                    // Negated so that a positive stick value moves the player up the screen, where
                    // Y grows downward.
                    directions.Y = -(float)msg.extraInfo;
                    break;
                case Msgs.keyLeft:
                    // Press (true) subtracts and release (false) adds back, so directions returns
                    // to its earlier value when the key is let go. For example, pressing Left
                    // gives -a, adding Right gives 0, and releasing Left gives +a.
                    if ((bool)msg.extraInfo)
                    {
                        directions.X -= AccVelocity;
                    }
                    else
                    {
                        directions.X += AccVelocity;
                    }
                    break;
                case Msgs.keyRight:
                    if ((bool)msg.extraInfo)
                    {
                        directions.X += AccVelocity;
                    }
                    else
                    {
                        directions.X -= AccVelocity;
                    }
                    break;
                case Msgs.keyUp:
                    if ((bool)msg.extraInfo)
                    {
                        directions.Y -= AccVelocity;
                    }
                    else
                    {
                        directions.Y += AccVelocity;
                    }
                    break;
                case Msgs.keyDown:
                    if ((bool)msg.extraInfo)
                    {
                        directions.Y += AccVelocity;
                    }
                    else
                    {
                        directions.Y -= AccVelocity;
                    }
                    break;
                case Msgs.boosted:
                    nextAnimType = AnimationType.Boost;
                    break;

                case Msgs.bossDead:
                    // After the boss dies, the player is revived, held still and made invincible.
                    // Both the boost and the player stop receiving keySpace.
                    lockedControl = true;
                    Alive = true;
                    isGrabbed = false;
                    invincibility.Active = true;
                    MessagePasser.Unsubscribe((int)Msgs.keySpace, boost);
                    MessagePasser.Unsubscribe((int)Msgs.keySpace, this);

                    SetNextAnimType(AnimationType.Paddle);
                    break;

                // keySpace is caught here so that it never reaches base.Receive.
                case Msgs.keySpace:

                    break;

                default:
                    base.Receive(msg);
                    break;
            }

        }

        public override IAttribute CloneDeep()
        {
            // Builds a new Player from the current settings, using HealthMax as starting health
            // and a zero velocity. The constructor then runs Init on it.
            return new Player(Art, Position, Size, Tint, Scale, Depth, Luminous, GlowSize, HealthMax,
            MaxVelocity, AccVelocity, DecVelocity, DeathTint, poisoned, boost, invincibility, behaviours, baubles,
            Alive, Vector2.Zero, Animations, AnimationSequences);
        }



        internal void Reset()
        {
            Alive = true;
            poisoned.Deactivate(this);
            lastVel = new Vector2(0, 1);
            Velocity = Vector2.Zero;
            modVelocity = Vector2.Zero;
            // Centred horizontally, 200 px down. For example, a width of 1280 and a Size of 64
            // give an x of 608.
            Position = new Vector2((Grodspelet.ScreenBounds.Width - Size) * .5f, 200);
            SetAnimation(AnimationType.Idle, AnimationDir.Down);
            isGrabbed = false;
            Health = this.HealthMax;
            modVelocity = Vector2.Zero;
            lockedControl = false;
            lockPosition = false;
            boost.vel = Vector2.Zero;
            boost.status = Boost.Status.nothing;
            aboveSurface = false;
            Angle = 0;
            Mirror = SpriteEffects.None;
            // Idle is queued so that DetermineAnimation applies it on the next animation pass.
            nextAnimType = AnimationType.Idle;
        }
    }
}
