/*
 * Runs the global flow of a game from state that other classes read. While Advance is set, Update
 * moves the camera, dims with depth, switches on boss mode past bossStartPos, and after bossDead
 * carries the ascent until the camera is back at the top, where a timed ending starts. Each frame
 * it also handles bubble spawning, the restart fade, the wiggle shader and the revive light.
 * Receive starts and stops the camera on wave messages, counts saved frogs and sets blur and
 * shader effects. Camera position and speed, boss and ascent flags are static, so all instances
 * and callers share them.
 */
using System;
using Microsoft.Xna.Framework;
using MessageMachine;
using ShaderMachine;

namespace Grodspelet.World
{
    /// <summary>
    /// Global game flow: camera descent and ascent, ending timeline, bubble spawning, restart fade,
    /// blur and the revive light.
    /// </summary>
    class GameState : ISubscriber
    {

        #region Fields

        /// <summary>
        /// Durations of the three ending stages, in milliseconds.
        /// </summary>
        const int pauseBeforeEndingSplash = 3000;
        public const int endingBlackTime = 2000;
        public const int endingSplashTime = 2000;

        /// <summary>
        /// Static, and zeroed by the constructor, so building a GameState resets the shared camera.
        /// </summary>
        public static Vector2 CamPosition { get; private set; }
        public static Vector2 CamMovement { get; private set; }
        public Vector2 LastPlayerPos;
        public bool Advance { get; set; }
        public static int frogsSavedTotal { get; set; }
        /// <summary>
        /// Counts saves in the current wave only; moved into frogsSavedTotal on finishedWave and
        /// dropped on restartWave, so a restarted wave's saves never reach the total.
        /// </summary>
        public static int frogsSavedThisWave { get; set; }
        public static bool bossMode = false;
        /// <summary>
        /// Camera depth beyond which Update turns on boss mode.
        /// </summary>
        public static int bossStartPos;
        public static bool ascentFinished;
        public static bool ascentStarted;
        public bool SpawningBubbles { get; set; }
        public int BubbleSpawnFreqMin { get; private set; }
        public int BubbleSpawnFreqMax { get; private set; }
        /// <summary>
        /// Milliseconds until the next bubble; starting at 0 makes the first bubble spawn on the
        /// first update.
        /// </summary>
        private int nextBubbleTimer;
        public bool IsRestartBlack;
        /// <summary>
        /// Counts up during the restart fade; RestartFade compares it with restartFadeTime in both
        /// phases.
        /// </summary>
        public int restartFadeTimer;
        public int restartFadeTime;
        public System.Random rand { get; private set; }
        public int BlurAllTimer { get; private set; }
        public float PlayerParallaxInfluence { get; private set; }
        public ShaderManager shaders;
        public bool IsRestartFading { get; set; }
        private bool playerSuffocating;
        private SoundMachine.VariableSetter soundProgression;
        public static bool BossIsDying { get; private set; }
        public bool surfaceShading;

        /// <summary>
        /// Update moves Increase to Decrease to Neutral; Neutral does nothing, so another caller
        /// must set Increase to start the light.
        /// </summary>
        public enum ReviveLightState { Increase, Decrease, Neutral };
        public ReviveLightState reviveLightState;
        public float reviveLightSize;
        public Vector2 reviveLightOrigin;
        /// <summary>
        /// Used twice: as growth per millisecond while increasing, and as the fraction faded per
        /// frame while decreasing.
        /// </summary>
        private float reviveLightSpeed;
        private float reviveLightMax;
        public Vector2 reviveLightPos;
        public Color reviveLightColor;

        /// <summary>
        /// BlurDistance values that damage, suffocation and the restart switch between.
        /// </summary>
        public float blurNormal;
        public float blurDamage;
        public float dimFactor;
        public float dimFactorMax;
        public int endingTimer;
        /// <summary>
        /// none holds until the ascent finishes; done is final, as no case leaves it.
        /// </summary>
        public enum EndState { none, pause, toBlack, toSplash, done }
        public EndState endState;
        #endregion

        #region Init Methods
        public GameState(Vector2 camMovement, int bubbleSpawnFreqMin, int bubbleSpawnFreqMax,
            float playerParallaxInfluence, int restartFadeTime, ShaderManager shaders)
        {
            CamMovement = camMovement;
            CamPosition = Vector2.Zero;

            BubbleSpawnFreqMax = bubbleSpawnFreqMax;
            BubbleSpawnFreqMin = bubbleSpawnFreqMin;
            PlayerParallaxInfluence = playerParallaxInfluence;

            this.restartFadeTime = restartFadeTime;
            this.restartFadeTimer = 0;

            this.shaders = shaders;

            this.rand = new Random();

            SpawningBubbles = true;
            Advance = false;
            ascentFinished = false;
            ascentStarted = false;
            nextBubbleTimer = 0;

            LastPlayerPos = Vector2.Zero;
            
            // Starts at zero, since CamPosition was just reset.
            soundProgression = new SoundMachine.VariableSetter("Progression", CamPosition.Y);

            // Centred horizontally and 100 units below the bottom edge.
            reviveLightPos = new Vector2(Grodspelet.ScreenBounds.Width * 0.5f, Grodspelet.ScreenBounds.Height + 100);
            reviveLightSpeed = 0.16f;
            reviveLightMax = 30f;
            reviveLightState = ReviveLightState.Neutral;
            reviveLightColor = Color.White;

            dimFactorMax = 0.6f;

            MessagePasser.Subscribe(new int[] { (int)Msgs.newWave, (int)Msgs.finishedWave, (int)Msgs.reachedBottom,
            (int)Msgs.bossDead, (int)Msgs.playerGotHit, (int)Msgs.playerSuffocating, (int)Msgs.frogSaved,
                (int)Msgs.ceaseEffect, (int)Msgs.applyEffect, (int)Msgs.restartWave},
                this);
        }
        #endregion

        #region Update Methods
        public void Update(int elapsedTime)
        {
            // Refreshed every frame, whether or not the camera advances.
            LastPlayerPos = ObjectManager.PlayerPosition;

            if (Advance)
            {
                // The camera moves twice the configured speed per millisecond; after bossDead,
                // CamMovement is negative, so the same line carries the ascent.
                CamPosition += CamMovement * elapsedTime * 2;
                MessagePasser.Send(new Message((int)Msgs.updateCamPosition, CamPosition, this));

                // Dimming grows linearly with depth, e.g. halfway to MaxDepth gives 0.3 with
                // dimFactorMax at 0.6.
                dimFactor = dimFactorMax * CamPosition.Y / ObjectManager.MaxDepth;

                // Switches once; after that the else branch runs every frame for the rest of the
                // game.
                if (CamPosition.Y > bossStartPos && !bossMode)
                {
                    // On the switching frame the else branch is skipped, so the progression sound
                    // and the ending check resume on the next frame.
                    bossMode = true;
                    MessagePasser.Send(new Message((int)Msgs.bossMode));
                }
                else
                {
                    // The progression sound parameter stops updating past a depth of 11400.
                    if (CamPosition.Y < 11400f)
                    {
                        soundProgression.value = CamPosition.Y;
                        MessagePasser.Send(new Message((int)Msgs.changeSoundEventParameters, soundProgression, this));
                    }
                    // The ending starts when the camera climbs back to the surface after the boss
                    // has died.
                    if (BossIsDying && CamPosition.Y <= 0 && !ascentFinished)
                    {
                        // Stopping Advance hands control to the ascentFinished branch from the
                        // next frame on.
                        Advance = false;
                        ascentFinished = true;

                        endingTimer = 0;
                        endState = EndState.pause;
                    }
                }
            }
            else if (ascentFinished)
            {
                // In done nothing checks the timer, so it just keeps counting.
                endingTimer += elapsedTime;

                // Ending timeline: 3000 ms pause, 2000 ms to black, 2000 ms to splash, then done;
                // each stage resets endingTimer.
                switch (endState)
                {
                    case EndState.pause:
                        // A stage ends on the first frame at or past its limit, and the overshoot
                        // is dropped by resetting to 0: with 16 ms frames the pause ends after 188
                        // frames, at 3008 ms.
                        if (endingTimer >= pauseBeforeEndingSplash)
                        {
                            endState = EndState.toBlack;
                            endingTimer = 0;
                        }
                        break;
                    case EndState.toBlack:
                        if (endingTimer >= endingBlackTime)
                        {
                            endState = EndState.toSplash;
                            endingTimer = 0;
                        }
                        break;
                    case EndState.toSplash:
                        if (endingTimer >= endingSplashTime)
                        {
                            endState = EndState.done;
                            endingTimer = 0;
                        }
                        break;
                }
            }

            // Spawning runs whether or not the camera advances; only reachedBottom stops it here.
            if (SpawningBubbles)
                BubbleSpawn(elapsedTime);

            if (IsRestartFading)
                RestartFade(elapsedTime);

            // With a 16 ms frame the wiggle timer gains 0.48 while suffocating against 0.0128
            // otherwise.
            shaders.IncShaderValue("BWiggle", "fTimer", elapsedTime * (playerSuffocating ? .03f : .0008f));
            if (BlurAllTimer > 0)
            {
                // While damage blur lasts, the wiggle timer speeds up in proportion to the time
                // left, e.g. 200 ms left adds 0.008 per elapsed ms.
                shaders.IncShaderValue("BWiggle", "fTimer", elapsedTime * .00004f * BlurAllTimer);
                BlurAllTimer -= elapsedTime;
                if (BlurAllTimer <= 0)
                {
                    // Once the damage blur runs out, the normal blur distance is restored.
                    shaders.SetShaderValue("BWiggle", "BlurDistance", blurNormal);
                }
            }

            switch (reviveLightState)
            {
                case ReviveLightState.Increase:
                    // At 0.16 per ms the light grows from 0 to 30 in about 188 ms of updates.
                    reviveLightSize += reviveLightSpeed * elapsedTime;
                    if (reviveLightSize >= reviveLightMax)
                    {
                        reviveLightState = ReviveLightState.Decrease;
                    }
                    break;
                case ReviveLightState.Decrease:
                    // Fades by 16% per frame rather than per millisecond, so the fade length
                    // depends on frame rate.
                    reviveLightColor *= (1 - reviveLightSpeed);
                    // Multiplying a Color scales all four channels, alpha included; from 255,
                    // alpha drops to 10 or less after about 19 frames.
                    if (reviveLightColor.A <= 10)
                    {
                        // Resetting size and colour lets the next Increase start from nothing at
                        // full white.
                        reviveLightState = ReviveLightState.Neutral;
                        reviveLightColor = Color.White;
                        reviveLightSize = 0;
                    }
                    break;
            }
        }

        /// <summary>
        /// Two phases: first reach restartFadeTime to go black, then hold black for 1000 more ms
        /// before sending restartWave.
        /// </summary>
        public void RestartFade(int elapsedTime)
        {
            restartFadeTimer += elapsedTime;

            // With restartFadeTime 2000, the screen is black after 2000 ms, the timer is rewound
            // to 1000, and restartWave goes out 1000 ms later. If restartFadeTime is below 1000
            // the rewind is negative, but the black phase is still 1000 ms.
            if (restartFadeTimer >= restartFadeTime)
            {
                if (IsRestartBlack)
                {
                    // The message carries true, which subscribers such as Grapple need before they
                    // reset their grab state.
                    MessagePasser.Send(new Message((int)Msgs.restartWave, true, this));
                    IsRestartBlack = false;
                    IsRestartFading = false;
                    // A zero timer makes BubbleSpawn emit a bubble on its next call.
                    nextBubbleTimer = 0;
                    BlurAllTimer = 0;
                    shaders.SetShaderValue("BWiggle", "BlurDistance", blurNormal);
                    playerSuffocating = false;
                    restartFadeTimer = 0;
                }
                else
                {
                    IsRestartBlack = true;
                    // Rewinds the timer so the black phase lasts exactly 1000 ms.
                    restartFadeTimer = restartFadeTime - 1000;
                }

            }
        }
        private void BubbleSpawn(int elapsedTime)
        {
            nextBubbleTimer -= elapsedTime;
            if (nextBubbleTimer <= 0)
            {
                // No bubbles spawn in boss mode, and the timer then stays at or below zero.
                if (!bossMode)
                {
                    // Random.Next excludes the upper bound, so the delay is in
                    // [BubbleSpawnFreqMin, BubbleSpawnFreqMax).
                    nextBubbleTimer = rand.Next(BubbleSpawnFreqMin, BubbleSpawnFreqMax);
                    // Each bubble starts at the bottom edge, at a random x in [0,
                    // ScreenBounds.Right).
                    MessagePasser.Send(new Message((int)Msgs.spawnBubble,
                        new Vector2(rand.Next(0, Grodspelet.ScreenBounds.Right), Grodspelet.ScreenBounds.Bottom),
                        this));
                }
            }
        }
        /// <summary>
        /// Scales both components, while SetCameraSpeed replaces only Y and keeps X.
        /// </summary>
        public static void MultiplyCameraSpeed(float multiplier)
        {
            CamMovement = CamMovement * multiplier;
        }

        public static void SetCameraSpeed(float value)
        {
            CamMovement = new Vector2(CamMovement.X, value);
        }
        #endregion

        #region Receive
        public void Receive(Message msg)
        {
            switch (msg.msgType)
            {
                case (int)Msgs.newWave:
                    // newWave halts the camera between waves; finishedWave below starts it again.
                    Advance = false;
                    break;
                case (int)Msgs.finishedWave:
                    Advance = true;
                    // This wave's saves are folded into the total before the wave counter is
                    // cleared.
                    frogsSavedTotal += frogsSavedThisWave;
                    frogsSavedThisWave = 0;
                    break;
                case (int)Msgs.reachedBottom:
                    // Nothing in this class sets SpawningBubbles true again after this.
                    SpawningBubbles = Advance = false;
                    break;
                // This case is never subscribed to in the constructor, so it only runs if another
                // path subscribes it.
                case (int)Msgs.keyEscape:
                    if ((bool)msg.extraInfo)
                        MessagePasser.Send(new Message((int)Msgs.quitGame));
                    break;
                case (int)Msgs.restartWave:
                    frogsSavedThisWave = 0;
                    break;
                case (int)Msgs.playerGotHit:
                    // Update spends these 200 ms speeding up the wiggle and then restores
                    // blurNormal.
                    BlurAllTimer = 200;
                    shaders.SetShaderValue(("BWiggle"), ("BlurDistance"), blurDamage);
                    break;
                case (int)Msgs.playerSuffocating:
                    // Stopping suffocation also puts the blur back to blurNormal.
                    playerSuffocating = (bool)msg.extraInfo;
                    shaders.SetShaderValue(("BWiggle"), ("BlurDistance"), playerSuffocating ? blurDamage : blurNormal);
                    break;
                case (int)Msgs.applyEffect:
                    // The effect is named by extraInfo's text, and surfaceShading records only the
                    // latest apply or cease, not which effect.
                    shaders.ToggleShader(msg.extraInfo.ToString(), true);
                    surfaceShading = true;
                    break;
                case (int)Msgs.ceaseEffect:
                    shaders.ToggleShader(msg.extraInfo.ToString(), false);
                    surfaceShading = false;
                    break;
                // With CamMovement at (0, 0.1), the ascent speed becomes (0, -0.3); as Update
                // doubles it per ms, the camera rises 0.6 units per millisecond.
                case (int)Msgs.bossDead:
                    // Reverses the camera and triples its speed for the ascent.
                    CamMovement = -(CamMovement * 3);
                    // Update checks this flag to end the ascent once CamPosition.Y is at or above
                    // the top.
                    BossIsDying = true;
                    break;
                case (int)Msgs.frogSaved:
                    // Counts each saved frog toward the current wave.
                    frogsSavedThisWave++;
                    break;
            }
        }
        #endregion
    }
}
