namespace Grodspelet
{
	using System;
	using System.Collections.Generic;
	using Controllers;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Audio;
	using Microsoft.Xna.Framework.Content;
	using Microsoft.Xna.Framework.Graphics;
	using Microsoft.Xna.Framework.Input;
	using Microsoft.Xna.Framework.Media;
	using EasyConfig;
	using Screens;
	using MessageMachine;
	using InputXMachine;
	using World;

	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public class Grodspelet : Microsoft.Xna.Framework.Game,ISubscriber
	{
		public static ConfigFile config;
		public static GraphicsDeviceManager graphics;
		public static ContentManager content;

		SpriteBatch spriteBatch;
		int gameW = 1280;
		int gameH = 720;
		int fullscreenH;
		public static Rectangle ScreenBounds
		{
			get;
			private set;
		}


		InputWin input;
		Input360 inputPad;

		AudioControl audioControl;
		

		Stack<IScreen> screens;
		
		
		public Grodspelet()
		{
			graphics = new GraphicsDeviceManager(this);
			
		}
		
		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			content = Content;
			content.RootDirectory = "Content";
			config = new ConfigFile(content.RootDirectory + "/Config.cfg");

			graphics.PreferredBackBufferWidth = gameW;
			// The height stays 720 in windowed mode. fullscreenH is recomputed below from the
			// display mode.
			graphics.PreferredBackBufferHeight = fullscreenH = gameH;
			ScreenBounds = new Rectangle(0, 0, gameW, gameH);

			graphics.IsFullScreen = config.SettingGroups["Video"].Settings["bFullscreen"].GetValueAsBool();
			// Keeps the display's aspect ratio at the fixed 1280 width. On a 1920x1200 display
			// this gives 1280*1200/1920 = 800. The multiply comes before the integer divide so the
			// fraction isn't truncated to zero.
			fullscreenH = gameW*graphics.GraphicsDevice.DisplayMode.Height/graphics.GraphicsDevice.DisplayMode.Width;
			if (graphics.IsFullScreen) 
			{
				graphics.PreferredBackBufferHeight = fullscreenH;
				// Centres the 1280x720 play area vertically in the taller back buffer. With 800 it
				// starts at y = (800-720)/2 = 40.
				ScreenBounds = new Rectangle(0, (fullscreenH-gameH)/2, gameW, gameH);
			}

			this.Window.AllowUserResizing = false;
			this.Window.Title = "They Breathe";
			graphics.SynchronizeWithVerticalRetrace = config.SettingGroups["Video"].Settings["bVSync"].GetValueAsBool();
			graphics.ApplyChanges();

			audioControl = new AudioControl("GrodspeletContent_WinSound\\" + config.SettingGroups["Audio"].Settings["sWinSettings"].GetValueAsString(), "GrodspeletContent_WinSound\\" + config.SettingGroups["Audio"].Settings["sWinWaveFile"].GetValueAsString(), "GrodspeletContent_WinSound\\" + config.SettingGroups["Audio"].Settings["sWinSoundFile"].GetValueAsString(), new LevelReader().ReadSounds(content.RootDirectory + "/" + config.SettingGroups["Audio"].Settings["sSounds"].GetValueAsString()), config.SettingGroups["Audio"].Settings["fVolume"].GetValueAsFloat());

			input = new InputWin((int)KeyActions.addKey, (int)KeyActions.removeKey, (int)KeyActions.clearKeys);
			inputPad = new Input360((int)KeyActions.addPadButton, (int)KeyActions.removePadButton, (int)KeyActions.clearPadButtons, (int)KeyActions.leftStickX, (int)KeyActions.leftStickY);
			
			screens = new Stack<IScreen>();

			// Update and Draw call Peek without checking, so the stack must hold a screen before
			// the first frame.
			screens.Push(new GameScreen(config.SettingGroups["Difficulties"].Settings["s4Medium"].GetValueAsStringArray(), this.GraphicsDevice));

			InputWin.AddKey(Keys.F11, (int)KeyActions.Fullscreen, this);

			MessagePasser.Subscribe((int)MessageTypes.PopScreen, this);
			MessagePasser.Subscribe((int)MessageTypes.Exit, this);

			base.Initialize();
		}

		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			// Create a new SpriteBatch, which can be used to draw textures.
			spriteBatch = new SpriteBatch(GraphicsDevice);
		}
		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
		}
		
		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			
			// While the window is inactive, input, audio and screens are all frozen.
			if (this.IsActive)
			{
				inputPad.Update(PlayerIndex.One);
				input.Update();
				audioControl.Update();

				// A screen returns true from Update when it is finished, and it is then popped.
				// Milliseconds is only the 0-999 component of the elapsed time.
				if (screens.Peek().Update(gameTime.ElapsedGameTime.Milliseconds))
					PopScreen();
				base.Update(gameTime);
			}
		}

		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
			GraphicsDevice.Clear(Color.Gray);

			screens.Peek().Render(spriteBatch, GraphicsDevice);

			base.Draw(gameTime);
		}


		public void Receive(Message msg)
		{
			if (msg.msgType == (int)MessageTypes.Exit)
				this.Exit();
			if (msg.msgType == (int)MessageTypes.PopScreen)
				PopScreen();
			// For this message extraInfo must hold a bool, or the cast throws.
			if (msg.msgType == (int)KeyActions.Fullscreen && (bool)msg.extraInfo)
			{
				graphics.ToggleFullScreen();
				if (graphics.IsFullScreen)
				{
					// Must match the fullscreen layout set up in Initialize.
					graphics.PreferredBackBufferHeight = fullscreenH;
					ScreenBounds = new Rectangle(0, (fullscreenH - gameH)/2, gameW, gameH);
				}
				else
				{
					graphics.PreferredBackBufferHeight = gameH;
					ScreenBounds = new Rectangle(0,0, gameW, gameH);
				}
				// The new back buffer height only takes effect after this call.
				graphics.ApplyChanges();
			}
		}

		/// <summary>
		/// Puts a screen on top of the stack and sets the current screen as inactive
		/// </summary>
		/// <param name="screen">The screen to push</param>
		void PushScreen(IScreen screen)
		{
			// Peek throws on an empty stack, so at least one screen must already be present.
			screens.Peek().Active = false;
			screens.Push(screen);
		}

		/// <summary>
		/// Removes the top screen of the stack and disposes if nescesary
		/// Or exits the game if no screens remains
		/// </summary>
		void PopScreen()
		{
			screens.Pop().Dispose();
			// An empty stack means nothing is left to show, so the game exits.
			if (screens.Count == 0)
				this.Exit();
			else
				screens.Peek().Active = true;
		}
	}
}
