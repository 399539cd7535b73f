/*
 * Runs the main play screen as a four-state machine (title, game, pause, ending). Update moves the
 * parallax, the shared GameState and the ObjectManager, and Render builds each frame from several
 * render targets. The constructor loads a difficulty-specific config into the static Values,
 * builds GameState, ParallaxManager and ObjectManager from the derived file paths, and seats the
 * player in the title pose with control locked. Input arrives only as messages through Receive,
 * which switches states, moves the brightness slider and sets the resume/restart choice;
 * UpdateTitle registers key bindings in two stages. The intro fades, the title dive and the boss
 * ending each run off a counter fed by elapsedTime and compared against fixed thresholds, and
 * Dispose releases the subscriptions and GPU targets.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using ParallaxMachine;
using MessageMachine;
using ShaderMachine;
using HelperMachine;
using Grodspelet.World;
using Grodspelet.Creatures;
using Grodspelet.Baubles;
using Grodspelet.Behaviours;
using EasyConfig;


namespace Grodspelet.Screens
{
    /// <summary>
    /// Implements IScreen for update and draw, ISubscriber so that MessagePasser can deliver
    /// messages to Receive, and IDisposable so the owner can free its render targets and shaders.
    /// </summary>
    internal class GameScreen : IScreen, ISubscriber, IDisposable
    {
        /// <summary>
        /// Update and Render both switch on this value; only title, pause and ending get their own
        /// overlay pass in Render, while game draws just the shared scene.
        /// </summary>
        private enum State
        {
            game,
            pause,
            title,
            ending,
        }

        /// <summary>
        /// Static and reassigned by every constructor call, so code that reads GameScreen.Values
        /// sees the config of the most recently built screen.
        /// </summary>
        public static ConfigFile Values { get; private set; }

        /// <summary>
        /// Receive returns at once while this is false, so clearing it mutes all keyboard, pad and
        /// game messages without unsubscribing.
        /// </summary>
        public bool Active { get; set; }

        // BRIGHTNESS
        private const byte brightnessMax = 140;
        /// <summary>
        /// Slider step. Starting from the neutral 70, seven Right presses reach the 140 maximum and
        /// seven Left presses reach 0, so the value always stays a multiple of 10.
        /// </summary>
        private const byte brightnessInc = 10;
        /// <summary>
        /// Neutral gray with 70 on every channel. The Brightness setter always writes the same
        /// value into all four channels, and A is read back as the current setting, where 70 means
        /// no correction.
        /// </summary>
        private Color brightnessColorNeutral = new Color(70, 70, 70, 70);
        /// <summary>
        /// Writing a value recomputes the additive flag and both correction colors, so those three
        /// fields only change through this setter.
        /// </summary>
        private byte Brightness
        {
            get { return brightnessColorNeutral.A; }
            set
            {
                // Clamping to 0..140 keeps the slider sprite inside its track, since RenderTitle
                // positions it at A/140 along the track.
                brightnessColorNeutral.A = brightnessColorNeutral.R = brightnessColorNeutral.G = brightnessColorNeutral.B = (byte)MathHelper.Clamp(value, 0, brightnessMax);
                // Exactly 70 counts as not additive, so the darkening path is taken with an alpha
                // of 0, which draws nothing visible.
                brightnessAdditive = brightnessColorNeutral.A > 70;
                // The amount added above neutral; for example, brightness 100 gives
                // Color(30,30,30,30). For values below 70 the byte cast wraps, but then
                // brightnessAdditive is false and Render does not draw this color.
                brightnessColorAdd = new Color((byte)(brightnessColorNeutral.R - 70), (byte)(brightnessColorNeutral.G - 70), (byte)(brightnessColorNeutral.B - 70), (byte)(brightnessColorNeutral.A - 70));
                // Alpha of the black darkening overlay; for example, brightness 40 gives alpha 30,
                // about 12% black. This color is only drawn when brightnessAdditive is false.
                brightnessColorSub = new Color(0, 0, 0, (int)(byte)(70 - brightnessColorNeutral.A));
            }
        }
        /// <summary>
        /// Left end of the slider track, 300 px from the left edge at height 500, before the
        /// ScreenBounds.Y offset that RenderTitle adds.
        /// </summary>
        private Vector2 brightnessSliderStart = new Vector2(300, 500);
        /// <summary>
        /// Right end of the track, derived from the screen width so that the track keeps a 300 px
        /// margin on both sides.
        /// </summary>
        private Vector2 brightnessSliderEnd = new Vector2(Grodspelet.ScreenBounds.Width - 300, 500);
        /// <summary>
        /// Dim tint for the cog flower reference image while the slider is shown, so the player can
        /// adjust until the faint image is just visible.
        /// </summary>
        private Color brightnessCompareColor = new Color(22, 22, 22, 22);
        private Color brightnessColorAdd;
        private Color brightnessColorSub;
        /// <summary>
        /// Read from the Effects config. It chooses between the Brightness shader and the additive
        /// or subtractive overlay drawn at the end of Render.
        /// </summary>
        private bool IsShadingBrightness;
        /// <summary>
        /// Until the first Left or Right press, brightnessColorAdd is still the default all-zero
        /// Color, so the additive overlay adds nothing.
        /// </summary>
        private bool brightnessAdditive = true;

        // GAMESTATE
        private State state;
        /// <summary>
        /// Per-screen instance; GameState also exposes static members (CamMovement, CamPosition,
        /// bossMode, ascent flags) that this class reads directly.
        /// </summary>
        private GameState gameState;
        private ObjectManager objectManager;
        private ParallaxManager parallaxManager;

        // GRAPHICS
        private readonly RenderTarget2D screenTarget;
        private readonly RenderTarget2D brightnessTarget;
        /// <summary>
        /// Used only in fullscreen mode, where the scene is drawn here first and then stretched
        /// onto ScreenBounds on the back buffer.
        /// </summary>
        private readonly RenderTarget2D finalTarget;

        // LIGHTS
        private readonly RenderTarget2D lightTarget;
        /// <summary>
        /// A single glow sprite, drawn once for each luminous object into lightTarget.
        /// </summary>
        private readonly Texture2D lightTexture;
        /// <summary>
        /// The texture's center, so glows are centered on each sprite's Position.
        /// </summary>
        private readonly Vector2 lightOrigin;

        // Surface
        private readonly RenderTarget2D surfaceTarget;

        // SHADERS
        private ShaderManager shaders;
        /// <summary>
        /// Handle returned by AddShader, kept so Render can apply this effect alone through
        /// DrawEffect.
        /// </summary>
        private Shader brightnessShader;

        // FOR EXIT & START
        private bool isExiting, isStarting;
        /// <summary>
        /// True while the brightness slider is on screen. It stays true after Space confirms the
        /// choice, until the intro ends, and that keeps Space from starting the game during the
        /// remaining fades.
        /// </summary>
        private bool settingBrightness = false;
        private bool settingBrightnessDone = false;
        /// <summary>
        /// startDelayTimer is used twice: first for the intro timeline, then reset to 0 and reused
        /// for the title dive after StartGame. exitTimer drives the fade before the exit message.
        /// </summary>
        private int startDelayTimer, exitTimer;

        // TIME & TIMERS
        bool preTitle = true;
        /// <summary>
        /// Intro thresholds in elapsedTime units, measured on startDelayTimer. Logo fade-in ends at
        /// 1500, good-luck fade-in runs 1500–4000, hold until 6000, fade-out until 8000, and the
        /// reveal of the title scene until 9000.
        /// </summary>
        int fadeInLogoScreenTime = 1500, fadeInGoodLuckTime = 4000, GoodLuckTime = 6000, fadeOutLogoScreenTime = 8000, fadeToTitleTime = 9000;
        /// <summary>
        /// During the title dive the player rises between 900 and 1100. At 0.1 px per unit that is
        /// 20 px, from the 380 start up to the 360 of playerDiveStart.
        /// </summary>
        int climbDelayTime = 900, climbedDelayTime = 1100;
        /// <summary>
        /// Dive thresholds: the arc runs from 1650 to 2500, then decays under velocity until 3200,
        /// when play begins; exitTime is the length of the exit fade.
        /// </summary>
        int jumpDelayTime = 1650, jumpTotalTime = 2500, startDelayTime = 3200, exitTime = 500;

        // TITLE STUFF
        private Texture2D titleButtonAGfx;
        private Texture2D titleButtonBGfx;
        private Texture2D descendTextGfx;
        private Texture2D escapeTextGfx;
        private Vector2 titleButtonAPos = new Vector2(290, 590);
        private Vector2 titleButtonBPos = new Vector2(690, 590);
        private Vector2 descendPos = new Vector2(365, 595);
        private Vector2 escapePos = new Vector2(760, 598);

        /// <summary>
        /// X is the horizontal distance of the dive arc and Y its peak height; the swapped pair (Y,
        /// X) is also used as the direction of the post-jump velocity.
        /// </summary>
        private Vector2 playerDivePath = new Vector2(300, 100);
        private Vector2 playerDiveStart = new Vector2(460, 360);
        /// <summary>
        /// The title seat. The dive begins 40 px higher, at playerDiveStart, after the climb.
        /// </summary>
        private Vector2 playerSitStart = new Vector2(460, 400);

        Texture2D pauseScreenImage, openingSplashScreen, cogFlower, goodLuck, sliderSprite;
        Texture2D pauseScreenBuyImage, deathScreenBuyImage;
        Texture2D pauseScreenImagePad, openingSplashScreenPad;

        /// <summary>
        /// Separates the first frame after jumpTotalTime, which starts the real game, from the
        /// later frames, which only slow the player.
        /// </summary>
        private bool playerHitSurface = false;

        Vector2 cogFlowerPos = new Vector2(550,220), goodLuckPos = new Vector2(460,440);

        /// <summary>
        /// Speed at the moment of entering the water; it falls linearly to 0 by startDelayTime.
        /// </summary>
        float playerDiveVel = 20f;




        /// <summary>
        /// The current title choice: true selects resume and false selects restart. It starts as
        /// true only when a save exists, and the first entry into the water loads the save when it
        /// is set.
        /// </summary>
        public bool loadGame = false;

        /// <summary>
        /// While false during play, Render shows the press-space hint; the first Space in play sets
        /// it and sends a revive message.
        /// </summary>
        public bool playerHasBoosted;

        private Texture2D restart, resume;




        // CREDITS SCREEN
        private Texture2D pressSpace;
        /// <summary>
        /// Set once, when the credits song is requested. After that, endingTimer only advances
        /// again once GameState.ascentFinished is true.
        /// </summary>
        bool creditsStarted = false;

        Texture2D endingSplashScreen;

        Texture2D creditsMiderel;
        Texture2D creditsJalmera;
        Texture2D creditsRenverel;
        Texture2D creditsDordevan;
        Texture2D creditsMitefen;
        Texture2D creditsRallara;
        Texture2D creditsCalnevio;
        Texture2D creditsDrarotec;
        Texture2D creditsOld;
        Texture2D creditsFont;
        Texture2D creditsThanks;
        Texture2D creditsCopyright;

        Vector2 cMiderelPos;
        Vector2 cJalmeraPos;
        Vector2 cRenverelPos;
        Vector2 cDordevanPos;
        Vector2 cMitefenPos;
        Vector2 cRallaraPos;
        Vector2 cCalnevioPos;
        Vector2 cDrarotecPos;
        Vector2 cOldPos;
        Vector2 cFontPos;
        Vector2 cThanksPos;
        Vector2 cCopyrightPos;

        /// <summary>
        /// Per-unit rates for the boss's glow size; the scale changes by the same rate divided by
        /// 30 when shrinking and by 40 when growing.
        /// </summary>
        float glowIncSpeed = 0.1f;
        float glowDecSpeed = 0.01f;

        /// <summary>
        /// Ending thresholds on gameState.endingTimer: glow shrinks until 500, swells until 2500,
        /// fades until 5500, the ascent runs until 10000, and then the credits song starts.
        /// </summary>
        int timeGlowInward = 500;
        int timeGlowOutward = 2500;
        int timeFade = 5500;
        int timeBeforeCreditsSong = 10000;
        int timeCreditsFade = 15000;

        /// <summary>
        /// The paths array must hold at least four base names, in the order config, props,
        /// backgrounds, enemies. Construction loads content and ends with the screen on the title,
        /// player seated and locked.
        /// </summary>
        public GameScreen(string[] paths, GraphicsDevice graphicsDevice)
        {
            // Every level file sits under the content root plus a per-difficulty folder taken from
            // the global config's sInitPath.
            string prefix = Grodspelet.content.RootDirectory + "/" + Grodspelet.config.SettingGroups["Difficulties"].Settings["sInitPath"].GetValueAsString();
            for (int i = 0; i < paths.Length; i++)
            {
                // This rewrites the caller's array in place, so after construction it holds full
                // file paths, not base names.
                paths[i] = prefix + paths[i] + ".txt";
            }

            string configPath = paths[0];
            string propsPath = paths[1];
            string backgroundsPath = paths[2];
            string enemyPath = paths[3];

            // Must come before the GameState constructor and SetupShaders, both of which read
            // settings from Values.
            Values = new ConfigFile(configPath);
            shaders = new ShaderManager(graphicsDevice);

            // The camera moves only vertically, at fCamSpeed. The bubble spawn range, the player's
            // parallax influence and the restart fade time also come from the Values group.
            gameState = new GameState(
                new Vector2(0, Values.SettingGroups["Values"].Settings["fCamSpeed"].GetValueAsFloat()),
                Values.SettingGroups["Values"].Settings["iBubbleSpawnFreqMin"].GetValueAsInt(),
                Values.SettingGroups["Values"].Settings["iBubbleSpawnFreqMax"].GetValueAsInt(),
                Values.SettingGroups["Values"].Settings["fPlayerParallaxInfluence"].GetValueAsFloat(),
                Values.SettingGroups["Values"].Settings["iRestartFadeTime"].GetValueAsInt(),
                shaders);

            parallaxManager = new ParallaxManager();

            LevelReader levelReader = new LevelReader();
            // Fills the parallax manager's Background and Foreground fields through out
            // parameters. This must happen before ObjectManager is built, because that constructor
            // receives the same manager.
            levelReader.ReadBackgrounds(backgroundsPath, out parallaxManager.Background, out parallaxManager.Foreground);

            objectManager = new ObjectManager(enemyPath, propsPath, parallaxManager);

            // Runs after gameState exists because it writes the blur distances into it.
            SetupShaders(graphicsDevice);

            screenTarget = new RenderTarget2D(graphicsDevice, Grodspelet.ScreenBounds.Width, Grodspelet.ScreenBounds.Height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
            finalTarget = new RenderTarget2D(graphicsDevice, Grodspelet.ScreenBounds.Width, Grodspelet.ScreenBounds.Height, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);

            // LIGHTS
            lightTarget = new RenderTarget2D(graphicsDevice, Grodspelet.ScreenBounds.Width, Grodspelet.ScreenBounds.Height);
            lightTexture = Grodspelet.content.Load<Texture2D>(@"Graphics\Light32");
            lightOrigin = new Vector2(lightTexture.Width * 0.5f, lightTexture.Height * 0.5f);

            // Surface
            surfaceTarget = new RenderTarget2D(graphicsDevice, Grodspelet.ScreenBounds.Width, Grodspelet.ScreenBounds.Height);

            // Only these message types are subscribed here. The left, right, space and game keys
            // reach Receive through the AddKey and AddPadButton calls in UpdateTitle.
            MessagePasser.Subscribe((int)Msgs.restartWave, this);
            MessagePasser.Subscribe((int)Msgs.bossDead, this);
            MessagePasser.Subscribe((int)Msgs.revive, this);
            MessagePasser.Subscribe((int)Msgs.keyUp, this);
            MessagePasser.Subscribe((int)Msgs.keyDown, this);
            MessagePasser.Subscribe((int)Msgs.leftStickY, this);

            Active = true;
            // Defaults the title choice to resume whenever the object manager found a save.
            loadGame = objectManager.loadGameExists;
            state = State.title;
            // Also seeding LastPlayerPos keeps the first Parallax call from seeing a jump between
            // an old position and the seat.
            gameState.LastPlayerPos = ObjectManager.player.Position = playerSitStart;
            ObjectManager.player.SetNextAnimType(AnimationType.TitleIdle);
            ObjectManager.player.lockedControl = true;

            // Breathing and drowning are switched off while the player sits on the title.
            // UpdateTitle switches them back on when play starts.
            IBehaviour breathe = ObjectManager.player.behaviours.FirstOrDefault(b => b is Breathe);
            if (breathe != null) ((Breathe)breathe).active = false;

            IBehaviour drown = ObjectManager.player.behaviours.FirstOrDefault(d => d is Drown);
            if (drown != null) ((Drown)drown).active = false;

            titleButtonAGfx = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//a_button");
            titleButtonBGfx = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//b_button");
            descendTextGfx = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//menu_descend");
            escapeTextGfx = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//menu_escape");
            pauseScreenImage = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//pause_screen_01_win");
            pauseScreenImagePad = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//pause_screen_01");
            openingSplashScreen = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//opening_splash_screen_win");
            openingSplashScreenPad = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//opening_splash_screen");
            endingSplashScreen = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//ending_splash_screen");
            deathScreenBuyImage = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//a_button");
            cogFlower = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//cogFlower");
            goodLuck = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//goodLuck");
            sliderSprite = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//slider");

            // Credits images, drawn only while GameState.BossIsDying, at the positions set below.
            creditsMiderel = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//miderel");
            creditsJalmera = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//jalmera");
            creditsRenverel = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//renverel");
            creditsDordevan = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//dordevan");
            creditsMitefen = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//mitefen");
            creditsRallara = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//rallara");
            creditsCalnevio = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//zalvoza");
            creditsDrarotec = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//drarotec");
            creditsOld = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//originalteam");
            creditsFont = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//font");
            creditsThanks = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//thanktoerikbrivonix");
            creditsCopyright = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//copyright");

            restart = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//restart");
            resume = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//resume");

            pressSpace = Grodspelet.content.Load<Texture2D>(@"Graphics//Interface//onefinalhint");
            


            cMiderelPos = new Vector2(450f, 5200);
            cJalmeraPos = new Vector2(470f, 3600);
            cRenverelPos = new Vector2(50f, 4903.5f);
            cDordevanPos = new Vector2(400f, 3200);
            cMitefenPos = new Vector2(290f, 3800);
            cRallaraPos = new Vector2(50f, 4200);
            cCalnevioPos = new Vector2(750f, 4200);
            cDrarotecPos = new Vector2(750f, 4900);
            cOldPos = new Vector2(280f, 2000);
            cFontPos = new Vector2(400f, 2800);
            cThanksPos = new Vector2(450f, 1500);
            cCopyrightPos = new Vector2(50f, 1000);

            // For first Parallax update
            BasicParts.Vector2 move = new BasicParts.Vector2(0, 20);
            // A single 20 px downward nudge, applied to the layers and to every Props item in all
            // four prop lists, places everything at its parallax offset before the first frame is
            // drawn.
            parallaxManager.Update(move);
            foreach (Props p in objectManager.Props.Where(pr => pr is Props)) p.Parallax(move);
            foreach (Props p in objectManager.PropsF.Where(pr => pr is Props)) p.Parallax(move);
            foreach (Props p in objectManager.TempProps.Where(pr => pr is Props)) p.Parallax(move);
            foreach (Props p in objectManager.TempPropsF.Where(pr => pr is Props)) p.Parallax(move);

            // Load brightness control settings
            IsShadingBrightness = Values.SettingGroups["Effects"].Settings["bIsShadingBrightness"].GetValueAsBool();
            // Allocated here and freed in Dispose.
            brightnessTarget = new RenderTarget2D(graphicsDevice, Grodspelet.ScreenBounds.Width, Grodspelet.ScreenBounds.Height);
        }

        /// <summary>
        /// Both shaders are registered disabled. The wiggle blur is switched on when the player
        /// first enters the water, and the brightness shader is applied directly by Render through
        /// its handle.
        /// </summary>
        private void SetupShaders(GraphicsDevice graphicsDevice)
        {
            // Registered under the key "BWiggle", which ToggleShader and SetShaderValue use later
            // to find it.
            shaders.AddShader(Grodspelet.content.Load<Effect>(@"Effects\Wiggle"), "BWiggle", "BlurWiggle", false);
            // Normal and damage blur distances are stored on gameState, and the wiggle starts at
            // the normal distance.
            gameState.blurNormal = Values.SettingGroups["Effects"].Settings["fBlurDistance"].GetValueAsFloat();
            gameState.blurDamage = Values.SettingGroups["Effects"].Settings["fBlurDistanceDamage"].GetValueAsFloat();
            shaders.SetShaderValue("BWiggle", "BlurDistance", gameState.blurNormal);

            brightnessShader = shaders.AddShader(Grodspelet.content.Load<Effect>(@"Effects\Brightness"), "Brightness", "BrightnessTech", false);
        }

        /// <summary>
        /// Used only by UpdateTitle; the game and ending branches call gameState.Update directly.
        /// </summary>
        private void UpdateGS(int elapsedTime) { gameState.Update(elapsedTime); }

        /// <summary>
        /// Called once per frame. It returns false on every path.
        /// </summary>
        public bool Update(int elapsedTime)
        {
            // Object fading keeps running in every state, so a fade started before a pause or
            // state change still finishes.
            objectManager.UpdateFade(elapsedTime);

            switch (state)
            {
                case State.game:
                    Parallax(elapsedTime);
                    gameState.Update(elapsedTime);
                    objectManager.Update(elapsedTime);
                    break;

                case State.title:
                    return UpdateTitle(elapsedTime);

                case State.ending:
                    return UpdateEnding(elapsedTime);

                case State.pause:
                    return UpdatePause(elapsedTime);

            }
            return false;
        }

        /// <summary>
        /// During the intro (preTitle), this drives the logo and slider timeline. After StartGame,
        /// it drives the scripted dive until play begins.
        /// </summary>
        private bool UpdateTitle(int elapsedTime)
        {
            // The world keeps animating behind the intro and title overlays.
            Parallax(elapsedTime);
            UpdateGS(elapsedTime);
            objectManager.Update(elapsedTime);

            // Each branch below checks startDelayTimer against fixed thresholds.
            if (preTitle)
            {
                // The timer freezes while the slider waits for confirmation, and resumes from
                // about 1500 once Space confirms, carrying on into the good-luck fades.
                if (!settingBrightness || settingBrightnessDone) startDelayTimer += elapsedTime;

                // Once settingBrightness is true this test fails, so after confirmation the
                // else-if below is the branch that eventually ends the intro.
                if (startDelayTimer > fadeInLogoScreenTime && !settingBrightness) // After the logo fade time, let the player control brightness.
                {
                    // Skipped only if the choice was already confirmed, so the slider bindings are
                    // added once.
                    if (!settingBrightnessDone) // If the player has not done anything, let him set the brightness
                    {
                        // Setting this before adding the bindings stops this branch from running
                        // again on the next frame.
                        settingBrightness = true;
                        // Add keys for controlling brightness
                        InputXMachine.InputWin.AddKey(Keys.Left, (int)Msgs.keyLeft, this);
                        // Keyboard and pad both map to the same three messages, so Receive handles
                        // a single set of brightness inputs.
                        InputXMachine.InputWin.AddKey(Keys.Right, (int)Msgs.keyRight, this);
                        InputXMachine.InputWin.AddKey(Keys.Space, (int)Msgs.keySpace, this);
                        InputXMachine.Input360.AddPadButton(Buttons.DPadLeft, (int)Msgs.keyLeft, this);
                        InputXMachine.Input360.AddPadButton(Buttons.DPadRight, (int)Msgs.keyRight, this);
                        InputXMachine.Input360.AddPadButton(Buttons.LeftThumbstickLeft, (int)Msgs.keyLeft, this);
                        InputXMachine.Input360.AddPadButton(Buttons.LeftThumbstickRight, (int)Msgs.keyRight, this);
                        InputXMachine.Input360.AddPadButton(Buttons.A, (int)Msgs.keySpace, this);
                    }
                }
                else if (startDelayTimer > fadeToTitleTime)
                {
                    // Resets both slider flags so that Space, which stays subscribed, now starts
                    // the game from the title instead of confirming brightness.
                    preTitle = false;
                    settingBrightnessDone = false;
                    settingBrightness = false;
                    startDelayTimer = 0;
                    // Left and right no longer reach Receive, which freezes the brightness for the
                    // rest of the session.
                    MessagePasser.Unsubscribe((int)Msgs.keyLeft, this);
                    MessagePasser.Unsubscribe((int)Msgs.keyRight, this);

                    // Play bindings, added only after the intro so that pause, restart and quit
                    // cannot fire during the logo sequence.
                    InputXMachine.InputWin.AddKey(Keys.R, (int)Msgs.keyRestart, this);
                    InputXMachine.InputWin.AddKey(Keys.Escape, (int)Msgs.keyEscape, this);
                    InputXMachine.InputWin.AddKey(Keys.Q, (int)Msgs.keyQ, this);
                    InputXMachine.Input360.AddPadButton(Buttons.Start, (int)Msgs.padStart, this);
                    InputXMachine.Input360.AddPadButton(Buttons.Back, (int)Msgs.keyRestart, this);
                    InputXMachine.Input360.AddPadButton(Buttons.B, (int)Msgs.padB, this);
                    InputXMachine.Input360.AddPadButton(Buttons.Back, (int)Msgs.padB, this);
                    InputXMachine.Input360.AddPadButton(Buttons.Y, (int)Msgs.keyQ, this);
                }
            }
            else if (isStarting)
            {
                // The dive timeline runs on startDelayTimer from 0: seated 20 px up until 900,
                // climbing until 1100, holding until 1650, arcing until 2500, slowing until 3200,
                // and then play begins.
                startDelayTimer += elapsedTime;

                // Tested first, so once 3200 is reached every later frame lands here, leaving the
                // state in game.
                if (startDelayTimer >= startDelayTime) //  start the game
                {
                    // Control is handed back and the survival behaviours that the constructor
                    // disabled are turned back on.
                    state = State.game;
                    ObjectManager.player.lockedControl = false;
                    // A rotation of Math.PI radians turns the sprite half a turn from its
                    // unrotated orientation.
                    ObjectManager.player.Angle = (float)Math.PI;
                    IBehaviour breathe = ObjectManager.player.behaviours.FirstOrDefault(b => b is Breathe);
                    if (breathe != null) ((Breathe)breathe).active = true;

                    IBehaviour drown = ObjectManager.player.behaviours.FirstOrDefault(d => d is Drown);
                    if (drown != null) ((Drown)drown).active = true;
                }
                else if (startDelayTimer >= jumpTotalTime) // final jump to get to the surface
                {
                    // After the first frame past 2500, the speed falls linearly. For example, at
                    // 2850 the factor is 1 − 350/700 = 0.5, giving 10 along the normalized (100,
                    // 300) direction, which is roughly (0.32, 0.95).
                    if (playerHitSurface)
                        ObjectManager.player.Velocity = Vector2.Normalize(new Vector2(playerDivePath.Y, playerDivePath.X)) * playerDiveVel * (1 - (float)(startDelayTimer - jumpTotalTime) / (float)(startDelayTime - jumpTotalTime));
                    else
                    {
                        // Resuming fades the objects out over 200 and loads the save at the very
                        // moment the player enters the water.
                        if (loadGame)
                        {
                            objectManager.FadeOut(200);
                            objectManager.LoadGame();
                        }

                        // Set before anything else so the branch above takes over on the next
                        // frame.
                        playerHitSurface = true;
                        // This is where it happens
                        ObjectManager.player.Velocity = Vector2.Normalize(new Vector2(playerDivePath.Y, playerDivePath.X)) * playerDiveVel;
                        // From here on, Parallax uses camera-driven scrolling instead of following
                        // the player.
                        gameState.Advance = true; //Start the real game!

                        // The underwater blur and the surface pass in Render both start at the
                        // moment of entry.
                        shaders.ToggleShader("BWiggle", true);
                        gameState.surfaceShading = true;

                        // The position 90 px above the player is sent as the payload of a
                        // TextImageText message.
                        MessagePasser.Send(new Message((int)Msgs.TextImageText, ObjectManager.player.Position + new Vector2(0f, -90f), this));
                    }
                }
                else if (startDelayTimer > jumpDelayTime)
                {
                    // The final huge jump out of the water!
                    double t = (double)(startDelayTimer - jumpDelayTime) / (double)(jumpTotalTime - jumpDelayTime);
                    // t goes from 0 to 1 across 1650..2500, and the sine covers 1.25π. It peaks at
                    // t = 0.4, 100 px above the start at x 580, and ends near −0.71, about 71 px
                    // below the start at x 760, which is the entry into the water.
                    float y = (float)Math.Sin(t * MathHelper.PiOver2 * 2.5);
                    ObjectManager.player.Position = playerDiveStart + new Vector2(playerDivePath.X * (float)t, -playerDivePath.Y * y);
                }
                else if (startDelayTimer > climbDelayTime && startDelayTimer < climbedDelayTime)
                    ObjectManager.player.Position += new Vector2(0f, -0.1f) * elapsedTime;
                else if (startDelayTimer < climbDelayTime)
                    ObjectManager.player.Position = new Vector2(playerSitStart.X, playerSitStart.Y - 20);

            }
            return false;
        }
        /// <summary>
        /// While paused, nothing is updated except object fades (in Update) and the exit or restart
        /// timers.
        /// </summary>
        private bool UpdatePause(int elapsedTime)
        {
            // Once exitTime has elapsed, the exit message is sent on each later frame of this
            // state.
            if (isExiting)
            {
                exitTimer += elapsedTime;
                if (exitTimer > exitTime) MessagePasser.Send(new Message((int)Msgs.exitGame));
            }
            else if (gameState.IsRestartFading) gameState.RestartFade(elapsedTime);

            return false;
        }
        /// <summary>
        /// The ending runs the world as in play, lets the player's ending animation read the camera
        /// movement, and scripts the boss's death on gameState.endingTimer.
        /// </summary>
        private bool UpdateEnding(int elapsedTime)
        {
            Parallax(elapsedTime);
            gameState.Update(elapsedTime);
            objectManager.Update(elapsedTime);
            // ascentStarted is passed by ref, so the player's ending update can change the static
            // flag directly.
            ObjectManager.player.UpdateEnding(elapsedTime,  GameState.CamMovement, ref GameState.ascentStarted);

            // The timer pauses after the credits song starts, until the ascent is reported
            // finished.
            if (!creditsStarted || GameState.ascentFinished)
            {
                gameState.endingTimer += elapsedTime;
            }

            // Leaving the water turns off both the wiggle blur and the separate surface render
            // pass.
            if (ObjectManager.player.AboveSurfaceTest)
            {
                shaders.ToggleShader("BWiggle", false);
                gameState.surfaceShading = false;
            }

            // The whole death script is skipped once the ascent is finished, but the exit check
            // below still runs.
            if (!GameState.ascentFinished)
            {
                // Phase 1, up to 500: the boss shrinks and its bauble heads fade out.
                if (gameState.endingTimer < timeGlowInward)
                {
                    ObjectManager.boss.GlowSize -= glowDecSpeed * elapsedTime;
                    ObjectManager.boss.Scale -= glowDecSpeed * elapsedTime / 30f;
                    ObjectManager.boss.Size = ObjectManager.boss.Scale * ObjectManager.boss.maxSize;

                    // Linear fade to 0 over the phase; at 250 the tint is 0.5.
                    float bossTint = 1 - (float)gameState.endingTimer / (float)timeGlowInward;
                    foreach (BLookingHead bauble in ObjectManager.boss.baubles)
                    {
                        bauble.sprite.Tint = Color.White * bossTint;
                    }

                    // Resent every frame of this phase, with the same values each time.
                    MessagePasser.Send(new Message((int)Msgs.ShaderEditWiggle, 1.0f, this));
                    MessagePasser.Send(new Message((int)Msgs.ShaderChangeWiggle, 1, this));
                }
                else if (gameState.endingTimer < timeGlowOutward)
                {

                    // Phase 2, 500 to 2500: the glow swells and the boss body fades out.
                    ObjectManager.boss.GlowSize += glowIncSpeed * elapsedTime;
                    ObjectManager.boss.Scale += glowIncSpeed * elapsedTime / 40f;
                    // At 1500, level = 1 − 1000/2000 = 0.5.
                    float level = (1 - (float)(gameState.endingTimer - timeGlowInward) / (float)(timeGlowOutward - timeGlowInward));
                    ObjectManager.boss.Tint = Color.White * level;
                    ObjectManager.boss.Size = ObjectManager.boss.Scale * ObjectManager.boss.maxSize;
                    // The glow fades over the longer span 500..5500, so at 1500 it is 1 −
                    // 1000/5000 = 0.8, and it reaches 0 at the end of phase 3.
                    ObjectManager.boss.GlowColor = Color.White * (1 - (float)(gameState.endingTimer - timeGlowInward) / (float)(timeFade - timeGlowInward));
                    Vector2 sparklesPos = Vector2.Zero;

                    MessagePasser.Send(new Message((int)Msgs.ShaderEditWiggle, 0.3f, this));
                    MessagePasser.Send(new Message((int)Msgs.ShaderChangeWiggle, 1, this));
   
                    // Each frame with a positive size spawns five temporary props.
                    if (ObjectManager.boss.Size > 0)
                    {
                        // spawn bubbles
                        int range = (int)ObjectManager.boss.Size / 1;
                        // Offsets fall in [−range, range), range being the boss size truncated to
                        // an integer, so the whirl and the two bubbles appear in a square around
                        // the boss.
                        sparklesPos.X = ObjectManager.boss.Position.X + HelperMachine.Random.Rand.Next(-range, range);
                        sparklesPos.Y = ObjectManager.boss.Position.Y + HelperMachine.Random.Rand.Next(-range, range);
                        objectManager.SpawnTempProp(ObjectArt.bossWhirl, sparklesPos);

                        sparklesPos.X = ObjectManager.boss.Position.X + HelperMachine.Random.Rand.Next(-range, range);
                        sparklesPos.Y = ObjectManager.boss.Position.Y + HelperMachine.Random.Rand.Next(-range, range);
                        objectManager.SpawnTempProp(ObjectArt.bubbleMedium, sparklesPos);

                        sparklesPos.X = ObjectManager.boss.Position.X + HelperMachine.Random.Rand.Next(-range, range);
                        sparklesPos.Y = ObjectManager.boss.Position.Y + HelperMachine.Random.Rand.Next(-range, range);
                        objectManager.SpawnTempProp(ObjectArt.bubbleBig, sparklesPos);

                        // Poison and small bubbles go in the foreground temp list and start
                        // 100–199 px below the bottom of the screen, under the boss's X.
                        sparklesPos.X = ObjectManager.boss.Position.X + HelperMachine.Random.Rand.Next(-100, 100);
                        sparklesPos.Y = Grodspelet.ScreenBounds.Bottom + HelperMachine.Random.Rand.Next(100, 200);
                        objectManager.SpawnTempPropF(ObjectArt.bubblePoison, sparklesPos);

                        for (int i = 0; i < 2; i++)
                        {
                            sparklesPos.X = ObjectManager.boss.Position.X + HelperMachine.Random.Rand.Next(-100, 100);
                            sparklesPos.Y = Grodspelet.ScreenBounds.Bottom + HelperMachine.Random.Rand.Next(100, 200);
                            objectManager.SpawnTempPropF(ObjectArt.bubbleSmall, sparklesPos);

                        }
                    }
                }
                else if (gameState.endingTimer < timeFade)
                {
                    // Phase 3, 2500 to 5500: the glow keeps fading, from 0.6 down to 0, on the
                    // same 500..5500 ramp as phase 2.
                    ObjectManager.boss.GlowColor = Color.White * (1 - (float)(gameState.endingTimer - timeGlowInward) / (float)(timeFade - timeGlowInward));
                    // Marking the boss dead on every frame of the phase is idempotent.
                    ObjectManager.boss.Alive = false;

                    MessagePasser.Send(new Message((int)Msgs.ShaderEditWiggle, 0.1f, this));
                    MessagePasser.Send(new Message((int)Msgs.ShaderChangeWiggle, 1, this));
                }
                else if (gameState.endingTimer < timeBeforeCreditsSong)
                {
                    // Phase 4, 5500 to 10000: camera advance resumes and the player paddles
                    // upward.
                    GameState.ascentStarted = true;
                    gameState.Advance = true;
                    ObjectManager.player.SetNextAnimType(AnimationType.Paddle);
                }
                else if (!creditsStarted)
                {
                    // The flag makes the song request happen once, and it also freezes endingTimer
                    // (see above) until the ascent finishes.
                    creditsStarted = true;
                    MessagePasser.Send(new Message((int)Msgs.PlaySong, "CreditsMusic", this));
                }
            }

            // Same exit fade as in pause; EndGame only starts it once the end state is done.
            if (isExiting)
            {
                exitTimer += elapsedTime;
                if (exitTimer > exitTime) MessagePasser.Send(new Message((int)Msgs.exitGame));
            }

            return false;
        }

        /// <summary>
        /// Turns the player's movement since the last recorded position, scaled by
        /// PlayerParallaxInfluence, into layer motion; while Advance is true, it also scrolls
        /// everything by the camera's movement.
        /// </summary>
        private void Parallax(int elapsedTime)
        {
            // For example, with an influence of 0.5, a 4 px drop of the player gives a playerMove
            // of (0, 2).
            BasicParts.Vector2 playerMove = new BasicParts.Vector2(
                ObjectManager.PlayerPosition.X - gameState.LastPlayerPos.X,
                ObjectManager.PlayerPosition.Y - gameState.LastPlayerPos.Y) *
                gameState.PlayerParallaxInfluence;

            // Camera displacement for this frame; for example, a CamMovement of (0, 0.05) over 16
            // units gives (0, 0.8).
            Vector2 camMove = GameState.CamMovement * elapsedTime;
            // In this mode the camera scrolls the world: non-parallax objects are shifted by
            // −camMove, while parallax props and layers get the camera move plus the player's
            // move.
            if (gameState.Advance)
            {
                // Player Position = constant, Backgrounds do their own thing, Props =-camMove, Enemies = psuedo-gs-speed

                objectManager.MoveAllUp(-camMove);

                // A prop gets the combined move only if it is a Props with both parallaxing and
                // parallaxingY set; any other item moves rigidly with the camera.
                BasicParts.Vector2 totalMove = new BasicParts.Vector2(camMove.X, camMove.Y) + playerMove;
                parallaxManager.Update(totalMove);
                // The four prop lists get the same treatment, so a new list has to be added here,
                // in the fallback branch below and in RenderLights.
                objectManager.Props.ForEach(p =>
                {
                    if (p is Props && (p as Props).parallaxing && (p as Props).parallaxingY)
                        (p as Props).Parallax(totalMove);
                    else
                        p.Position -= camMove;
                });
                objectManager.PropsF.ForEach(p =>
                {
                    if (p is Props && (p as Props).parallaxing && (p as Props).parallaxingY)
                        (p as Props).Parallax(totalMove);
                    else
                        p.Position -= camMove;
                });
                // The water surface sprite is not in any list, so it is shifted separately to keep
                // it in place relative to the props.
                objectManager.propSurfaceBottom.Position -= camMove;
                objectManager.TempProps.ForEach(p =>
                {
                    if (p is Props && (p as Props).parallaxing && (p as Props).parallaxingY)
                        (p as Props).Parallax(totalMove);
                    else
                        p.Position -= camMove;
                });
                objectManager.TempPropsF.ForEach(p =>
                {
                    if (p is Props && (p as Props).parallaxing && (p as Props).parallaxingY)
                        (p as Props).Parallax(totalMove);
                    else
                        p.Position -= camMove;
                });
            }
            else
            {
                // player Position += .., Backgrounds do their own thing, Props parallax +=, Enemies = normal
                parallaxManager.Update(playerMove);
                // Before Advance, only the player's motion moves layers and props; items that are
                // not Props stay still.
                foreach (Props po in objectManager.Props.Where(pr => pr is Props)) po.Parallax(playerMove);
                foreach (Props po in objectManager.PropsF.Where(pr => pr is Props)) po.Parallax(playerMove);
                foreach (Props po in objectManager.TempProps.Where(pr => pr is Props)) po.Parallax(playerMove);
                foreach (Props po in objectManager.TempPropsF.Where(pr => pr is Props)) po.Parallax(playerMove);
            }
        }

        // LIGHT
        private void RenderLights(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
        {
            // Lights are drawn first into their own target, which Render later lays over the
            // scene.
            graphicsDevice.SetRenderTarget(lightTarget);
            // The clear is black with alpha set by dimFactor, so the target acts as a darkness
            // overlay into which the glows are painted.
            graphicsDevice.Clear(Color.Multiply(Color.Black, gameState.dimFactor));

            // Non-premultiplied blending lets the alpha of each glow color control how strongly it
            // replaces the darkness.
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);
            // The player, props, enemies and bubbles are drawn only if flagged Luminous; the boss
            // is drawn only in boss mode.
            if (ObjectManager.player.Luminous)
                RenderLight(spriteBatch, ObjectManager.player);
            foreach (Sprite x in objectManager.Props.Where(x => x.Luminous))
                RenderLight(spriteBatch, x);
            foreach (Sprite x in objectManager.PropsF.Where(x => x.Luminous))
                RenderLight(spriteBatch, x);
            foreach (Sprite x in objectManager.TempProps.Where(x => x.Luminous))
                RenderLight(spriteBatch, x);
            foreach (Sprite x in objectManager.TempPropsF.Where(x => x.Luminous))
                RenderLight(spriteBatch, x);
            foreach (Sprite x in objectManager.CurrentEnemies.Where(x => x.Luminous))
                RenderLight(spriteBatch, x);
            foreach (Sprite x in objectManager.Bubbles.Where(x => x.Luminous))
                RenderLight(spriteBatch, x);
            if (GameState.bossMode && ObjectManager.boss.Luminous)
                RenderLight(spriteBatch, ObjectManager.boss);

            // Any non-neutral revive state draws a stretched glow at the revive position, three
            // times wider than it is tall.
            if (gameState.reviveLightState != GameState.ReviveLightState.Neutral)
            {
                // Stacking five copies makes the glow more opaque than a single draw with the same
                // color would.
                for (int i = 0; i < 5; i++)
                {
                    spriteBatch.Draw(
                    lightTexture,
                    gameState.reviveLightPos,
                    null,
                    gameState.reviveLightColor,
                    0f,
                    new Vector2(lightTexture.Bounds.Center.X, lightTexture.Bounds.Height * 0.5f),
                    new Vector2(gameState.reviveLightSize * 3f, gameState.reviveLightSize),
                    SpriteEffects.None,
                    0.1f);
                }
            }

            spriteBatch.End();
        }
        /// <summary>
        /// Draws the light texture five times at the sprite's position with its GlowColor and
        /// GlowSize, for the same stacking effect.
        /// </summary>
        private void RenderLight(SpriteBatch spriteBatch, Sprite sprite)
        {
            for (int i = 0; i < 5; i++)
            {
                spriteBatch.Draw(
                    lightTexture,
                    sprite.Position,
                    null,
                    sprite.GlowColor,
                    0f,
                    lightOrigin,
                    sprite.GlowSize,
                    SpriteEffects.None,
                    0f);
            }
        }

        /// <summary>
        /// The frame is built in stages. Lights go to lightTarget; background, props and temp props
        /// go to screenTarget; bubbles, enemies and players follow; the water surface may go to
        /// surfaceTarget. Everything is then composited, with foreground layers, onto the back
        /// buffer or finalTarget, followed by state overlays, the restart fade and the brightness
        /// correction.
        /// </summary>
        public void Render(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
        {
            // Must run before DrawPreparation, since it switches the render target itself.
            RenderLights(spriteBatch, graphicsDevice);

            // The shader manager takes screenTarget as the drawing target, cleared to white, for
            // the background pass.
            shaders.DrawPreparation(Color.White, screenTarget);
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            foreach (Layer l in parallaxManager.Background)
            {
                // Each layer is a 2D grid of tiles, walked using the array's own bounds.
                Image[,] backs = l.backgrounds;
                int row = backs.GetUpperBound(0);
                int col = backs.GetUpperBound(1);
                for (int i = backs.GetLowerBound(0); i <= row; ++i)
                    for (int j = backs.GetLowerBound(1); j <= col; ++j)
                    {
                        Image backgroundImage = backs[i, j];
                        // Vertical culling only: a tile is drawn when any part of it overlaps
                        // 0..screen height.
                        if (backgroundImage.Position.Y < Grodspelet.ScreenBounds.Height && (backgroundImage.Position.Y + backgroundImage.Size.Y) > 0)
                        {
                            // Depth is 1 − index·0.0001, so under BackToFront a higher layer index
                            // draws on top; for example, index 3 gets 0.9997.
                            spriteBatch.Draw(
                                ((Background)backgroundImage).SpriteTexture,
                                new Vector2(backgroundImage.Position.X, backgroundImage.Position.Y),
                                null,
                                Color.White,
                                0f,
                                Vector2.Zero,
                                1f,
                                SpriteEffects.None,
                                1f - l.index * .0001f);
                        }
                    }
            }
            // Drawn in the same batch as the backgrounds, so depth sorting interleaves props with
            // the layers.
            objectManager.DrawProps(spriteBatch);
            objectManager.DrawTempProps(spriteBatch);

            spriteBatch.End();

            // Normally the shader effects run here, on the backgrounds and props only. While
            // BlurAllTimer is positive they run after the next batch instead, so creatures are
            // affected too.
            if (gameState.BlurAllTimer <= 0)
                shaders.DrawEffects(spriteBatch, BlendState.AlphaBlend, Color.White);

            // This batch draws bubbles, enemies and players in screen space, plus the menu labels
            // and the credits.
            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
            //Bubbles
            objectManager.DrawBubbles(spriteBatch);
            //Enemies
            objectManager.DrawEnemies(spriteBatch);
            //Drawing the player
            objectManager.DrawPlayers(spriteBatch);


            //Restart & Resume
            if (objectManager.loadGameExists && state != State.ending)
            {
                // The labels scroll at half the camera rate. The selected option is drawn white
                // and the other at half gray.
                spriteBatch.Draw(resume, new Vector2(870, 300) - GameState.CamPosition / 2f, loadGame ? Color.White : new Color(0.5f, 0.5f, 0.5f, 0.5f));
                spriteBatch.Draw(restart, new Vector2(870, 380) - GameState.CamPosition / 2f, loadGame ? new Color(0.5f, 0.5f, 0.5f, 0.5f) : Color.White);
            }


           // The press-space hint appears during play until the first boost.
           if (!playerHasBoosted && state == State.game)
            {
                spriteBatch.Draw(pressSpace, new Vector2(350, 600), new Color(0.7f,0.7f,0.7f,0.7f));
            }




            // DRAW CREDITS
            if (GameState.BossIsDying)
            {
                // All twelve credits images are drawn each frame while the boss is dying, and they
                // scroll into view at half the camera's rate.
                spriteBatch.Draw(creditsMiderel, cMiderelPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsJalmera, cJalmeraPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsRenverel, cRenverelPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsDordevan, cDordevanPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsMitefen, cMitefenPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsRallara, cRallaraPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsCalnevio, cCalnevioPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsDrarotec, cDrarotecPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsOld, cOldPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsFont, cFontPos - GameState.CamPosition / 2f, Color.White);
                spriteBatch.Draw(creditsThanks, cThanksPos - GameState.CamPosition /2f, Color.White);
                spriteBatch.Draw(creditsCopyright, cCopyrightPos -GameState.CamPosition /2f, Color.White);
            }



            // In boss mode the revive glow is also drawn in the scene batch, twice as wide as it
            // is tall, on top of the lightTarget version.
            if (GameState.bossMode && gameState.reviveLightState != GameState.ReviveLightState.Neutral)
            {
                for (int i = 0; i < 5; i++)
                {
                    spriteBatch.Draw(
                    lightTexture,
                    gameState.reviveLightPos,
                    null,
                    gameState.reviveLightColor,
                    0f,
                    new Vector2(lightTexture.Bounds.Center.X, lightTexture.Bounds.Height * 0.5f),
                    new Vector2(gameState.reviveLightSize * 2f, gameState.reviveLightSize),
                    SpriteEffects.None,
                    0.1f);
                }
            }


            spriteBatch.End();

            //Effect these layers
            if (gameState.BlurAllTimer > 0)
                shaders.DrawEffects(spriteBatch, BlendState.AlphaBlend, Color.White);

            // The surface sprite goes through the shaders on its own transparent target, so the
            // wiggle applies to it while the player is underwater.
            if (gameState.surfaceShading)
            {
                shaders.DrawPreparation(Color.Transparent, surfaceTarget);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                spriteBatch.Draw(objectManager.propSurfaceBottom.SpriteTexture, objectManager.propSurfaceBottom.Position, null, Color.White, 0f, objectManager.propSurfaceBottom.Origin, 1f, SpriteEffects.None, 0.9f);
                spriteBatch.End();
                shaders.DrawEffects(spriteBatch, BlendState.AlphaBlend, Color.Transparent);
            }


            // In windowed mode the composite goes straight to the back buffer; in fullscreen it
            // goes to finalTarget to be stretched. When brightness uses the shader, the target is
            // routed through the shader manager instead.
            if (!Grodspelet.graphics.IsFullScreen)
            {
                if (IsShadingBrightness)
                {
                    shaders.DrawPreparation(Color.White, null);
                }
                else
                {
                    graphicsDevice.SetRenderTarget(null);
                }
            }
            else
            {
                if (IsShadingBrightness)
                {
                    shaders.DrawPreparation(Color.White, finalTarget);
                }
                else
                {
                    graphicsDevice.SetRenderTarget(finalTarget);
                }
            }

            // Black shows wherever the scene targets leave gaps.
            graphicsDevice.Clear(Color.Black);
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            // Composite order: scene, water surface, light/darkness overlay, then foreground
            // layers and props on top of the lighting.
            spriteBatch.Draw(screenTarget, Vector2.Zero, Color.White);
            // Without surface shading, the surface sprite is drawn unblurred directly into the
            // composite.
            if (gameState.surfaceShading)
                spriteBatch.Draw(surfaceTarget, Vector2.Zero, Color.White);
            else
                spriteBatch.Draw(objectManager.propSurfaceBottom.SpriteTexture, objectManager.propSurfaceBottom.Position, null, Color.White, 0f, objectManager.propSurfaceBottom.Origin, 1f, SpriteEffects.None, .9f);
            // The light target sits above the scene and surface but below the foreground, so
            // foreground art is not darkened.
            spriteBatch.Draw(lightTarget, Vector2.Zero, Color.White);
            // Unlike the background pass, foreground tiles are not culled.
            foreach (Layer l in parallaxManager.Foreground)
            {
                Image[,] backs = l.backgrounds;
                int row = backs.GetUpperBound(0);
                int col = backs.GetUpperBound(1);
                for (int i = backs.GetLowerBound(0); i <= row; ++i)
                    for (int j = backs.GetLowerBound(1); j <= col; ++j)
                    {
                        Image backgroundImage = backs[i, j];
                        spriteBatch.Draw(
                            ((Background)backgroundImage).SpriteTexture,
                            new Vector2(backgroundImage.Position.X, backgroundImage.Position.Y),
                            null,
                            Color.White,
                            0f,
                            Vector2.Zero,
                            1f,
                            SpriteEffects.None,
                            1f - l.index * .0001f);
                    }
            }
            objectManager.DrawPropsF(spriteBatch);
            objectManager.DrawTempPropsF(spriteBatch);
            objectManager.DrawBlackout(spriteBatch);

            spriteBatch.End();

            // Stretches the screen-sized composite to fill ScreenBounds on the back buffer.
            if (Grodspelet.graphics.IsFullScreen)
            {
                graphicsDevice.SetRenderTarget(null);
                graphicsDevice.Clear(Color.Black);
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                spriteBatch.Draw(finalTarget, Grodspelet.ScreenBounds, Color.White);
                spriteBatch.End();
            }

            // State overlays are drawn after the composite and scaling, directly to the current
            // target, so they are not affected by the foreground or lighting.
            switch (state)
            {
                case State.pause:
                    RenderPause(spriteBatch);
                    break;
                case State.ending:
                    RenderEnding(spriteBatch);
                    break;
                case State.title:
                    RenderTitle(spriteBatch);
                    break;
            }

            // The restart fade covers everything, including the pause screen.
            if (gameState.IsRestartFading)
            {
                spriteBatch.Begin();
                // Fully black once IsRestartBlack is set; otherwise the alpha is
                // restartFadeTimer/restartFadeTime, for example half black halfway through.
                spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, gameState.IsRestartBlack ? Color.Black : new Color(0f, 0f, 0f, (float)gameState.restartFadeTimer / (float)gameState.restartFadeTime));
                spriteBatch.End();
            }

            // Brightness correction comes last, so it applies on top of the overlays and fades as
            // well.
            if (IsShadingBrightness)
            {
                shaders.DrawEffect(spriteBatch, brightnessShader, BlendState.AlphaBlend, Color.White);
            }
            else
            {
                // Above 70, gray is added to brighten; below 70, translucent black is blended over
                // to darken.
                if (brightnessAdditive)
                {
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive);
                    spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, brightnessColorAdd);
                }
                else
                {
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
                    spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, brightnessColorSub);
                }
                spriteBatch.End();
            }
        }

        /// <summary>
        /// The pad or keyboard variant of the pause image is chosen each frame, according to
        /// whether gamepad one is connected.
        /// </summary>
        private void RenderPause(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin();

            if (GamePad.GetState(PlayerIndex.One).IsConnected)
                spriteBatch.Draw(pauseScreenImagePad, Grodspelet.ScreenBounds, Color.White);
            else
                spriteBatch.Draw(pauseScreenImage, Grodspelet.ScreenBounds, Color.White);
            // The exit fade darkens the pause screen in proportion to exitTimer/exitTime.
            spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, new Color(0, 0, 0, (int)(byte)((float)exitTimer / (float)exitTime * 255f)));

            spriteBatch.End();
        }

        /// <summary>
        /// During the intro, overlays follow startDelayTimer. After the intro this batch draws
        /// nothing, and the title is the live scene itself.
        /// </summary>
        private void RenderTitle(SpriteBatch spriteBatch)
        {
            spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
            if (preTitle) // if not done with title fades
            {
                // The slider page appears while waiting for confirmation; once Space confirms, the
                // timer thresholds below take over.
                if (settingBrightness && !settingBrightnessDone)
                {
                    GamePadState input = GamePad.GetState(PlayerIndex.One);
                    if (input.IsConnected)
                        spriteBatch.Draw(openingSplashScreenPad, Grodspelet.ScreenBounds, Color.White);
                    else
                        spriteBatch.Draw(openingSplashScreen, Grodspelet.ScreenBounds, Color.White);

                    // The reference image uses the dim compare color, so a correct setting leaves
                    // it just visible.
                    spriteBatch.Draw(cogFlower, cogFlowerPos + new Vector2(0, Grodspelet.ScreenBounds.Y), brightnessCompareColor);

                    // The track is drawn as a 3 px tall stretch of the black texture, 40 px longer
                    // than the start-to-end span.
                    spriteBatch.Draw(ObjectManager.black, new Rectangle((int)brightnessSliderStart.X, (int)brightnessSliderStart.Y + Grodspelet.ScreenBounds.Y, (int)(brightnessSliderEnd.X - brightnessSliderStart.X + 40), 3), Color.White);

                    // The knob moves A/140 of the way along the track, so the neutral 70 sits at
                    // the midpoint, 18 px above the track line.
                    spriteBatch.Draw(
                        sliderSprite,
                        brightnessSliderStart + new Vector2(0, -18 + Grodspelet.ScreenBounds.Y) + brightnessColorNeutral.A / (float)brightnessMax * (brightnessSliderEnd - brightnessSliderStart),
                        null,
                        Color.White,
                        0f,
                        new Vector2(0.5f, 0.5f),
                        1f,
                        SpriteEffects.None,
                        0f);
                }
                else
                {
                    // 0–1500: splash shown under a black veil that clears as the timer rises.
                    if (startDelayTimer < fadeInLogoScreenTime)
                    {
                        GamePadState input = GamePad.GetState(PlayerIndex.One);
                        if (input.IsConnected)
                            spriteBatch.Draw(openingSplashScreenPad, Grodspelet.ScreenBounds, Color.White);
                        else
                            spriteBatch.Draw(openingSplashScreen, Grodspelet.ScreenBounds, Color.White);

                        spriteBatch.Draw(ObjectManager.black, new Rectangle((int)brightnessSliderStart.X, (int)brightnessSliderStart.Y + Grodspelet.ScreenBounds.Y, (int)(brightnessSliderEnd.X - brightnessSliderStart.X + 40), 3), Color.White);

                        // The reference image is drawn almost black here, before the slider
                        // appears.
                        spriteBatch.Draw(cogFlower, cogFlowerPos + new Vector2(0, Grodspelet.ScreenBounds.Y), new Color(3, 3, 3, 255));
                        // Alpha falls linearly from 255 to 0; for example, at 750 it is about 127.
                        spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, new Color(0, 0, 0, (int)(byte)((1 - (float)startDelayTimer / (float)fadeInLogoScreenTime) * 255)));
                    }
                    else
                    {
                        // 1500–4000: the splash is drawn tinted black, and the cog flower and
                        // good-luck images fade in.
                        if (startDelayTimer < fadeInGoodLuckTime)
                        {
                            GamePadState input = GamePad.GetState(PlayerIndex.One);
                            if (input.IsConnected)
                                spriteBatch.Draw(openingSplashScreenPad, Grodspelet.ScreenBounds, Color.Black);
                            else
                                spriteBatch.Draw(openingSplashScreen, Grodspelet.ScreenBounds, Color.Black);

                            // A black veil grows over the darkened splash as the phase progresses.
                            spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, new Color(0, 0, 0, (int)(byte)(((float)(startDelayTimer - fadeInLogoScreenTime) / (float)(fadeInGoodLuckTime - fadeInLogoScreenTime)) * 255)));
                            spriteBatch.Draw(cogFlower, cogFlowerPos + new Vector2(0, Grodspelet.ScreenBounds.Y), Color.White);
                            spriteBatch.Draw(goodLuck, goodLuckPos + new Vector2(0, Grodspelet.ScreenBounds.Y), Color.White);
                            // A second veil over the new images shrinks over the same span, so
                            // they fade in as the backdrop goes black; at 2750 both veils are
                            // about half opaque.
                            spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, new Color(0, 0, 0, (int)(byte)((1 - (float)(startDelayTimer - fadeInLogoScreenTime) / (float)(fadeInGoodLuckTime - fadeInLogoScreenTime)) * 255)));
                        }
                        else
                        {
                            // 4000–6000: the cog flower and good-luck images are held on black.
                            if (startDelayTimer < GoodLuckTime)
                            {
                                spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, Color.Black);
                                spriteBatch.Draw(cogFlower, cogFlowerPos + new Vector2(0, Grodspelet.ScreenBounds.Y), Color.White);
                                spriteBatch.Draw(goodLuck, goodLuckPos + new Vector2(0, Grodspelet.ScreenBounds.Y), Color.White);
                            }
                            else
                            {
                                if (startDelayTimer < fadeOutLogoScreenTime)
                                {
                                    spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, Color.Black);

                                    spriteBatch.Draw(cogFlower, cogFlowerPos + new Vector2(0, Grodspelet.ScreenBounds.Y), Color.White);
                                    spriteBatch.Draw(goodLuck, goodLuckPos + new Vector2(0, Grodspelet.ScreenBounds.Y), Color.White);
                                    // 6000–8000: a black veil builds over them; at 7000 it is
                                    // about half opaque.
                                    spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, new Color(0, 0, 0, (int)(byte)((float)(startDelayTimer - GoodLuckTime) / (float)(fadeOutLogoScreenTime - GoodLuckTime) * 255)));
                                }
                                else
                                {
                                    if (startDelayTimer < fadeToTitleTime)
                                    {
                                        // 8000–9000: the final veil clears from full black to
                                        // reveal the live title scene, and UpdateTitle ends the
                                        // intro just after 9000.
                                        spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, new Color(0, 0, 0, (int)(byte)((1 - ((float)(startDelayTimer - fadeOutLogoScreenTime) / (float)(fadeToTitleTime - fadeOutLogoScreenTime))) * 255)));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            spriteBatch.End();
        }

        /// <summary>
        /// Draws nothing while endState is none; the end-state transitions happen outside this
        /// method.
        /// </summary>
        private void RenderEnding(SpriteBatch spriteBatch)
        {
            if (gameState.endState != GameState.EndState.none)
            {
                spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied);

                // In toBlack the veil builds over 2000 units of endingTimer; at 1000 its alpha is
                // about 127.
                if (gameState.endState == GameState.EndState.toBlack)
                    spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, new Color(0, 0, 0, (int)(byte)((gameState.endingTimer / 2000f) * 255)));
                else if (gameState.endState == GameState.EndState.toSplash)
                {
                    spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, Color.Black);
                    // In toSplash the ending splash fades in over 2000 units and stays fully
                    // opaque after that; any other non-none state shows it at once.
                    spriteBatch.Draw(endingSplashScreen, Grodspelet.ScreenBounds, gameState.endingTimer >= 2000 ? Color.White : new Color(255, 255, 255, (int)(byte)(gameState.endingTimer / 2000f * 255)));
                }
                else
                {
                    spriteBatch.Draw(ObjectManager.black, Grodspelet.ScreenBounds, Color.Black);
                    spriteBatch.Draw(endingSplashScreen, Grodspelet.ScreenBounds, Color.White);
                }

                spriteBatch.End();
            }
        }

        /// <summary>
        /// The guard makes repeated Space or Start presses during the dive harmless. The dive
        /// itself is timed by UpdateTitle on the startDelayTimer that was reset when the intro
        /// ended.
        /// </summary>
        private void StartGame()
        {
            if (!isStarting)
            {
                isStarting = true;
                MessagePasser.Send(new Message((int)Msgs.startGame));
                ObjectManager.player.SetNextAnimType(AnimationType.TitleDive);
            }
        }
        /// <summary>
        /// Starts the exit fade once; UpdatePause and UpdateEnding send the exit message when it
        /// completes.
        /// </summary>
        private void EndGame()
        {
            if (!isExiting)
            {
                exitTimer = 0;
                isExiting = true;
            }
        }
        /// <summary>
        /// Also cancels any exit fade in progress, so quitting and then resuming leaves no partial
        /// fade.
        /// </summary>
        private void UnpauseGame()
        {
            state = State.game;
            MessagePasser.Send(new Message((int)Msgs.continueMusic));

            isExiting = false;
            exitTimer = 0;
        }
        /// <summary>
        /// Public, so code outside this class can pause as well as the Escape and Start handlers.
        /// </summary>
        public void PauseGame()
        {
            state = State.pause;
            MessagePasser.Send(new Message((int)Msgs.pauseMusic));
        }


        /// <summary>
        /// Key and button messages carry a bool extraInfo that is true for a press; leftStickY
        /// carries a float and revive may carry an Enemy.
        /// </summary>
        public void Receive(Message msg)
        {
            // A screen that is inactive but still subscribed ignores every message.
            if (!Active) return;

            switch ((Msgs)msg.msgType)
            {
                case Msgs.keyEscape:
                    // Escape is ignored during a restart fade. In the ending it only quits after
                    // endState reaches done, and it does nothing on the title.
                    if ((bool)msg.extraInfo && !gameState.IsRestartFading) // if it's a keyPress
                        switch (state)
                        {
                            case State.title:
                                break;
                            case State.pause:
                                UnpauseGame();
                                break;
                            case State.game:
                                PauseGame();
                                break;
                            case State.ending:
                                // Before the end state is done, Escape does nothing in the ending.
                                if (gameState.endState == GameState.EndState.done)
                                    EndGame();
                                break;
                        }
                    break;

                case Msgs.keySpace:
                    // Space has three roles, checked in order: confirm brightness and start the
                    // theme song, start the game from the title, or, once in play, trigger the
                    // one-time boost.
                    if (!settingBrightnessDone && settingBrightness && (bool)msg.extraInfo)
                    {
                        settingBrightnessDone = true;
                        MessagePasser.Send(new Message((int)Msgs.PlaySong, "themeSong", this));
                    }
                    else
                        if (!settingBrightness && state == State.title && (bool)msg.extraInfo)
                            StartGame();
                        else if (state == State.game && !playerHasBoosted)
                        {
                            // The boost sends revive with a null payload, so the revive light
                            // reuses its previous position.
                            playerHasBoosted = true;
                            MessagePasser.Send(new Message((int)Msgs.revive, null, this));
                        }
                    break;

                case Msgs.keyQ:
                    // Q quits from pause on a press, or from a finished ending.
                    if ((state == State.pause && (bool)msg.extraInfo)
                        || (state == State.ending && gameState.endState == GameState.EndState.done))
                        EndGame();
                    break;

                case Msgs.keyRestart:
                    // Restart is only accepted while paused and not already fading; the message it
                    // sends depends on whether the camera advance has started.
                    if (state == State.pause && !gameState.IsRestartFading && (bool)msg.extraInfo)
                        if (gameState.Advance)
                            MessagePasser.Send(new Message(29, this, this));
                        else
                            MessagePasser.Send(new Message((int)Msgs.restartWave, false, this));
                    break;

                case Msgs.bossDead:
                    // Stops the player before the ending script takes over.
                    ObjectManager.player.Velocity = Vector2.Zero;
                    state = State.ending;
                    break;

                case Msgs.restartWave:
                    // A false payload starts the fade to black and stops the boss music; a true
                    // payload returns to play.
                    if ((bool)msg.extraInfo == false)
                    {
                        gameState.IsRestartFading = true;
                        MessagePasser.Send(new Message((int)Msgs.stopBossMusic, "BossMusic", this));
                    }
                    else
                        UnpauseGame();

                    break;

                case Msgs.revive:
                    gameState.reviveLightState = GameState.ReviveLightState.Increase;
                    // A non-null payload is cast to Enemy, and its position becomes where the
                    // revive glow is drawn.
                    if (msg.extraInfo != null) gameState.reviveLightPos = ((Enemy)msg.extraInfo).Position;
                    MessagePasser.Send(new Message((int)Msgs.ShaderEditWiggle, 0.5f, this));
                    MessagePasser.Send(new Message((int)Msgs.ShaderChangeWiggle, 4000, this));
                    break;

                case Msgs.keyLeft:
                    // The Brightness > 0 guard, together with the 10-unit steps from 70, keeps the
                    // byte from wrapping below 0. The shader ratio moves 0.1 per step alongside
                    // it.
                    if (!settingBrightnessDone && (bool)msg.extraInfo && Brightness > 0)
                    {
                        Brightness -= brightnessInc;
                        shaders.IncShaderValue("Brightness", "AdjustmentRatio", -0.1f);
                    }
                    break;

                case Msgs.keyRight:
                    // The mirror image of Left, capped at brightnessMax.
                    if (!settingBrightnessDone && (bool)msg.extraInfo && Brightness < brightnessMax)
                    {
                        Brightness += brightnessInc;
                        shaders.IncShaderValue("Brightness", "AdjustmentRatio", 0.1f);
                    }
                    break;

                case Msgs.keyUp:
                    // On the title, Up selects resume when a save exists. Only a change of selection
                    // sends the combo move.
                    if (!settingBrightness && state == State.title && !isStarting)
                    {
                        if (!loadGame && objectManager.loadGameExists)
                        {
                            MessagePasser.Send(new Message((int)Msgs.PlayerComboMove, null, ObjectManager.player));
                            playerHasBoosted = true;
                            loadGame = true;
                            
                        }                        
                    }
                    break;

                case Msgs.keyDown:
                    // Down moves the choice to restart only on a press, only when resume was
                    // selected, and not during the slider or the dive; it also clears
                    // playerHasBoosted.
                    if (!settingBrightness && (bool)msg.extraInfo && state == State.title && !isStarting && loadGame)
                    {
                        MessagePasser.Send(new Message((int)Msgs.PlayerComboMove, null, ObjectManager.player));
                        playerHasBoosted = false;
                        loadGame = false;
                    }
                    break;

                case Msgs.leftStickY:
                    // The stick needs more than 0.3 in either direction. Positive selects resume
                    // when a save exists, and negative selects restart. Unlike the Up and Down
                    // keys, the stick leaves playerHasBoosted unchanged.
                    if (!settingBrightness && state == State.title && !isStarting)
                    {
                        if (loadGame && (float)msg.extraInfo < -0.3f)
                        {
                            MessagePasser.Send(new Message((int)Msgs.PlayerComboMove, null, ObjectManager.player));
                            loadGame = false;
                        }
                        else if (!loadGame && objectManager.loadGameExists && (float)msg.extraInfo > 0.3f)
                        {
                            MessagePasser.Send(new Message((int)Msgs.PlayerComboMove, null, ObjectManager.player));
                            loadGame = true;
                        }
                    }
                    break;

                case Msgs.padB:
                    // B resumes only from pause.
                    if (state == State.pause && (bool)msg.extraInfo) UnpauseGame();
                    break;

                case Msgs.padStart:
                    // Start behaves like Escape, except that on the title it starts the game.
                    if ((bool)msg.extraInfo)
                        switch (state)
                        {
                            case State.title:
                                StartGame();
                                break;
                            case State.pause:
                                UnpauseGame();
                                break;
                            case State.game:
                                PauseGame();
                                break;
                            case State.ending:
                                if (gameState.endState == GameState.EndState.done)
                                    EndGame();
                                break;
                        }
                    break;
            }
        }

        public void Dispose()
        {
            // Disposing clears the object manager's contents, ends the screen's subscriptions and
            // releases its render targets and its shader manager's.
            objectManager.ClearAll();
            // The list covers both the constructor's subscriptions and every message type that the
            // input bindings in UpdateTitle route to this screen.
            MessagePasser.Unsubscribe(new int[] { (int)Msgs.restartWave, (int)Msgs.bossDead, (int)Msgs.revive, (int)Msgs.keyUp, (int)Msgs.keyDown, (int)Msgs.leftStickY,
                (int)Msgs.keyLeft, (int)Msgs.keyRight, (int)Msgs.keySpace, (int)Msgs.keyRestart, (int)Msgs.keyEscape, (int)Msgs.keyQ, (int)Msgs.padB, (int)Msgs.padStart }, this);
            screenTarget.Dispose();
            brightnessTarget.Dispose();
            finalTarget.Dispose();
            lightTarget.Dispose();
            surfaceTarget.Dispose();
            shaders.Dispose();
        }
    }
}
