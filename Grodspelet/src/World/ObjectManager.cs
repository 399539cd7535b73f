/*
 * Builds and owns the world's live objects: the player, the boss, the current wave of enemies,
 * bubbles and four prop lists, and each frame it collides, updates and draws them. The constructor
 * fills a shared sprite dictionary, reads waves and props from level files, reads a two-integer
 * save record if one exists, and subscribes to message types so other objects can spawn or remove
 * things by sending messages. Update runs collisions first, then updates every list, and only at
 * its end removes the sprites queued in killList, so no list loses items while it is being walked.
 * Camera-position messages advance the wave index, save progress and swap in a freshly cloned
 * wave, while the fade fields drive a black filter colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Grodspelet.Creatures;
using Grodspelet.Baubles;
using ParallaxMachine;
using Microsoft.Xna.Framework.Media;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Microsoft.Xna.Framework.Input;
using MessageMachine;
using HelperMachine;
using Grodspelet.Screens;

namespace Grodspelet.World
{
    class ObjectManager : ISubscriber
    {
        /// <summary>
        /// Static initializer, so the content manager must be usable before the class is first
        /// touched; only DrawCollBox draws with it.
        /// </summary>
        public static readonly Texture2D black = Grodspelet.content.Load<Texture2D>("Graphics//Black");

        /// <summary>
        /// Maps each art key to a template sprite and its texture; the spawn methods deep-clone the
        /// template and the draw methods look textures up by Art. The constructor replaces it each
        /// time.
        /// </summary>
        public static Dictionary<ObjectArt, DictEntry> spriteDict;
        /// <summary>
        /// Wave templates from the level file; they are never played directly, because
        /// SetCurrentWave clones their enemies.
        /// </summary>
        private List<Wave> waves;
        /// <summary>
        /// Index of the wave whose start the camera last passed; it can run ahead of currentWave
        /// when RecCamPosition only advances the index.
        /// </summary>
        private int waveIndex;
        public static Boss boss;
        public static Player player;
        /// <summary>
        /// Props and PropsF persist for the level; TempProps and TempPropsF are dropped through
        /// killList once they leave the screen or rise above the surface.
        /// </summary>
        public List<Bubble> Bubbles;
        public List<Sprite> Props;
        public List<Sprite> TempProps;
        public List<Sprite> PropsF;
        public List<Sprite> TempPropsF;

        /// <summary>
        /// Filled by ReadWaves through its out parameter.
        /// </summary>
        public static int MaxDepth;
        private VideoPlayer videoPlayer;
        private Video trailerVideo;

        public Props propSurfaceBottom;

        /// <summary>
        /// Sprites queued for removal, drained at the end of Update so no list changes while it is
        /// being iterated.
        /// </summary>
        private List<Sprite> killList;
        /// <summary>
        /// Enemies requested by addEnemy messages, held until the next non-boss wave that has
        /// enemies, and dropped on a wave restart.
        /// </summary>
        private List<Enemy> extraEnemies;
        /// <summary>
        /// Returns the live list of the static current wave, so callers see additions and removals
        /// at once.
        /// </summary>
        public List<Enemy> CurrentEnemies { get { return currentWave.enemies; } }

        /// <summary>
        /// Holds deep clones of the template enemies, so a restart can rebuild the wave from the
        /// untouched template.
        /// </summary>
        public static Wave currentWave;

        /// <summary>
        /// Refreshed once per Update, right after the player moves.
        /// </summary>
        public static Vector2 PlayerPosition { get; private set; }

        #region serialization
        /// <summary>
        /// savedDepth and savedFrogs come from the save file in the constructor; loadPosition is
        /// the starting point of the wave LoadGame resumes from.
        /// </summary>
        public int savedDepth, savedFrogs, loadPosition;
        /// <summary>
        /// loadGameExists is true only when the saved depth lies past the fifth wave's start;
        /// loadGame is set by LoadGame.
        /// </summary>
        public bool loadGameExists, loadGame;
        #endregion
        
        /// <summary>
        /// Order matters here: the sprite dictionary must exist before players and enemies are set
        /// up, the enemy dictionary before the boss and waves, and the waves before the boss is
        /// placed and the first wave is cloned.
        /// </summary>
        public ObjectManager(string wavePath, string propPath, ParallaxManager parallax)
        {
            Spawner spawner = new Spawner();
            extraEnemies = new List<Enemy>();
            
            Props = new List<Sprite>(512);
            PropsF = new List<Sprite>(512);
            TempProps = new List<Sprite>(512);
            TempPropsF = new List<Sprite>(512);
            spriteDict = new Dictionary<ObjectArt, DictEntry>();

            spawner.SetupSpriteDict(ref spriteDict);
            player = spawner.SetupPlayers(ref spriteDict);
            Dictionary<String, Enemy> enemyDict = spawner.SetupEnemyDict(ref spriteDict);
            // Each enemy template's baubles get their sprites now, so every later clone carries
            // baubles that are already set up.
            foreach (var e in enemyDict)
            {
                e.Value.baubles.ForEach(b => b.SetupSprites(spriteDict));
            }
            // The "bossjelly" entry must exist and be a Boss; otherwise the as cast yields null
            // and SetupBoss fails on it.
            SetupBoss(enemyDict["bossjelly"] as Boss);
            LevelReader lvlReader = new LevelReader();
            waves = lvlReader.ReadWaves(wavePath, enemyDict, GameScreen.Values.SettingGroups["Values"].Settings["iEnemyStartMinDist"].GetValueAsInt(), 
                                                                GameScreen.Values.SettingGroups["Values"].Settings["iEnemyStartMaxDist"].GetValueAsInt(), out MaxDepth);
            lvlReader.ReadProps(propPath, parallax, ref Props, ref PropsF);

            // The layer depth is 1 minus the first foreground layer's index times 0.0001, minus
            // 0.00005; index 0 gives 0.99995 and index 2 gives 0.99975.
            propSurfaceBottom = new Props(ObjectArt.doodle, Vector2.Zero, 
                Grodspelet.content.Load<Texture2D>("Graphics\\Prop\\surface_bottom"), 
                1 - parallax.Foreground[0].index*0.0001f-0.00005f);
           
            propSurfaceBottom.layer = parallax.Foreground[0];
            propSurfaceBottom.Position = new Vector2(640, 476);
            propSurfaceBottom.AddAnimation(AnimationType.Idle, AnimationDir.None, 100, 1, 30, 1378, 1, Point.Zero, "Graphics\\Prop\\surface_bottom", true);
            

            Bubbles = new List<Bubble>();

            // First throws if no wave is flagged as the boss wave.
            boss.bossWorldPos = waves.First(w => w.boss).StartingPoint;
            // Starts the boss below the bottom of the screen by three scaled sizes; a height of
            // 720 with Size 100 and Scale 1 gives y = 1020.
            boss.Position = new Vector2(Grodspelet.ScreenBounds.Width * 0.5f, Grodspelet.ScreenBounds.Height+boss.Size*boss.Scale*3);
            // Two sizes above the boss's world position, truncated to an integer.
            GameState.bossStartPos = (int)(boss.bossWorldPos - boss.Size * 2);

            // waveIndex is still 0 here, matching waves[0] for the boss test inside
            // SetCurrentWave.
            SetCurrentWave(waves[0]);
            killList = new List<Sprite>();

            #region serialization            
            string savePath;
            if (SavePath(out savePath) && File.Exists(savePath))
            {
                XmlReader reader = XmlReader.Create(savePath);
                XmlSerializer serial = new XmlSerializer(typeof(int[]));
                int[] gameData = (int[])serial.Deserialize(reader);
                savedDepth = gameData[0];
                savedFrogs = gameData[1];
                reader.Close();
                // Needs at least five waves; the saved depth must be strictly beyond waves[4] for
                // loading to be offered.
                loadGameExists = savedDepth > waves[4].StartingPoint;
            }
            // Must exist before the Subscribe calls below, which add to it.
            receivers = new Dictionary<Msgs, Action<Message>>();
            #region subscription
            Subscribe(Msgs.camPosition, RecCamPosition);
            Subscribe(Msgs.breatheBubble, RecBreatheBubble);
            Subscribe(Msgs.breatheBubbleRed, RecBreatheBubbleRed);
            Subscribe(Msgs.spawnHealthBubble, RecSpawnHealthBubble);
            Subscribe(Msgs.spawnPoisonBubble, RecSpawnPoisonBubble);
            Subscribe(Msgs.spawnPoisonBubbleBig, RecSpawnPoisonBubbleBig);
            Subscribe(Msgs.killMe, RecKillMe);
            Subscribe(Msgs.deathBubble, RecDeath);
            Subscribe(Msgs.splash, RecSpawnSplash);
            Subscribe(Msgs.makeWaterRings, RecSpawnWRings);
            Subscribe(Msgs.makeWaterRingsMini, RecSpawnWRingsMini);
            Subscribe(Msgs.dropLegs, RecDropLegs);
            Subscribe(Msgs.spawnProp, RecSpawnProp);
            Subscribe(Msgs.restartWave, RecRestartWave);
            Subscribe(Msgs.bossStart, BossStart);
            Subscribe(Msgs.bossDead, SpawnFrogs);
            Subscribe(Msgs.addEnemy, RecAddEnemy);
            #endregion
            #endregion
        }

        /// <summary>
        /// Registers with the passer under the integer type and records the handler for Receive;
        /// subscribing one type twice throws from Dictionary.Add.
        /// </summary>
        private void Subscribe(Msgs type, Action<Message> func)  
        {
            MessagePasser.Subscribe((int)type, this);
            receivers.Add(type, func);
        }

        #region serialization
        private Dictionary<Msgs, Action<Message>> receivers;
        #endregion
        
        /// <summary>
        /// Setting the boos to the selected enemy _as_ a boss. Adding correct baubles to it.
        /// </summary>
        /// <param name="spawnedBoss"></param>
        private void SetupBoss(Boss spawnedBoss)
        {
            boss = spawnedBoss;
            boss.SetupBaubles();
        }
        /// <summary>
        /// Updates all 
        /// </summary>
        /// <param name="elapsedTime"></param>
        public void Update(int elapsedTime)
        {
            // Collisions use the positions from the end of the previous frame, before anything
            // moves.
            Collisions();

            // Background props update only while their y lies in the band from just above the top,
            // minus twice their size, down to MAX_POS_DOWN.
            Props.ForEach(s => 
            { 
      
                if (s.Position.Y <= Sprite.MAX_POS_DOWN && s.Position.Y > -s.Size * 2) 
                    s.Update(elapsedTime); });
            // Foreground props get 200 more pixels below MAX_POS_DOWN before they stop updating.
            PropsF.ForEach(s => 
            {

                 
                if (s.Position.Y <= Sprite.MAX_POS_DOWN + 200 && s.Position.Y > -s.Size * 2) 
                    s.Update(elapsedTime); });
            // Temporary props have no upper bound here because DrawTempProps queues those that
            // leave the top; all of them freeze once the ascent has finished.
            TempProps.ForEach(s => 
            {
                if (s.Position.Y <= Sprite.MAX_POS_DOWN && !GameState.ascentFinished)
                    s.Update(elapsedTime); });
            TempPropsF.ForEach(s => 
            {
                if (s.Position.Y <= Sprite.MAX_POS_DOWN + 200 && !GameState.ascentFinished) 
                    s.Update(elapsedTime); });

            Bubbles.ForEach(s => s.Update(elapsedTime));

            // The index loop rereads Count on each pass, so enemies appended during the loop still
            // update this frame.
            for (int i = 0; i < currentWave.enemies.Count; i++)
                currentWave.enemies[i].Update(elapsedTime);
            player.Update(elapsedTime);

            PlayerPosition = player.Position;

            // The boss updates every frame, even outside boss mode, where it is not drawn.
            boss.Update(elapsedTime, null);
            
            // Deferred removals from the draw methods and killMe messages happen only here.
            if (killList.Count > 0)
            {
                killList.ForEach(s => Kill(s));
                killList.Clear();
            }
        }
        /// <summary>
        /// Draws all objects
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void DrawAll(SpriteBatch spriteBatch)
        {
            // The temporary prop lists are not drawn here; DrawTempProps and DrawTempPropsF must
            // be called on their own.
            DrawEnemies(spriteBatch);
            DrawBubbles(spriteBatch);
            DrawPlayers(spriteBatch);
            DrawProps(spriteBatch);
            DrawPropsF(spriteBatch);
        }
        /// <summary>
        /// Draws all saved porps
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void DrawProps(SpriteBatch spriteBatch)
        {
            Props.ForEach(s => {
                             
                if (s.Position.Y <= Sprite.MAX_POS_DOWN && s.Position.Y > -s.Size * 2)
                    s.Draw(spriteBatch, s.SpriteTexture); });
        }
        /// <summary>
        /// Draws all props spawned using a dedicated command (these are removed when out for screen).
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void DrawTempProps(SpriteBatch spriteBatch)
        {
            // A prop is queued for removal once it is above the top by twice its size, or, while
            // the camera is above 1500, once it rises past -CamPosition.Y/2 + 455; with the camera
            // at 600 that line is y = 155, so a prop at y = 100 is queued. A sprite queued twice
            // is harmless, because the second Kill finds nothing to remove.
            for (int i = TempProps.Count - 1; i >= 0 ; i--)
            {
                if (TempProps[i].Position.Y < -TempProps[i].Size * 2 ||
                    (GameState.CamPosition.Y < 1500 && TempProps[i].Position.Y < -GameState.CamPosition.Y/2 + 455)) 
                    killList.Add(TempProps[i]);
                else if (TempProps[i].Position.Y - TempProps[i].Size * 2 < Grodspelet.ScreenBounds.Height && !GameState.ascentFinished)
                        TempProps[i].Draw(spriteBatch, TempProps[i].SpriteTexture);
            }
        }

        /// <summary>
        /// Draws all foreground props
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void DrawPropsF(SpriteBatch spriteBatch)
        {
            PropsF.ForEach(s =>
            {
                if (s.Position.Y <= Sprite.MAX_POS_DOWN && s.Position.Y > -s.Size * 2)
                    s.Draw(spriteBatch, s.SpriteTexture);
            });
        }
        /// <summary>
        /// Draws all foreground props spawned using a dedicated command (these are removed when out for screen).
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void DrawTempPropsF(SpriteBatch spriteBatch)
        {
            for (int i = TempPropsF.Count - 1; i >= 0; i--)
            {
                // Unlike DrawTempProps, only small breath bubbles are culled at the surface line;
                // other foreground temp props go only when they leave the top.
                if (TempPropsF[i].Position.Y < -TempPropsF[i].Size * 2 || 
                    ((TempPropsF[i].Art == ObjectArt.bubbleSmall || 
                      TempPropsF[i].Art == ObjectArt.bubbleSmallRed) && 
                        (GameState.CamPosition.Y < 1500 && 
                        TempPropsF[i].Position.Y < -GameState.CamPosition.Y /2 +455)))                   //or its a bubble behind the surface.
                    killList.Add(TempPropsF[i]);
                else if (TempPropsF[i].Position.Y < Grodspelet.ScreenBounds.Height && !GameState.ascentFinished)
                    TempPropsF[i].Draw(spriteBatch, TempPropsF[i].SpriteTexture);
            }
        }

        /// <summary>
        /// Draws all enmies
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void DrawEnemies(SpriteBatch spriteBatch)
        {
            // Textures come from the dictionary by Art rather than from the sprite itself.
            currentWave.enemies.ForEach(s => s.Draw(spriteBatch, spriteDict[s.Art].texture));
            // The boss is drawn only in boss mode and while alive.
            if (GameState.bossMode && boss.Alive) boss.Draw(spriteBatch, spriteDict[boss.Art].texture);
        }
        /// <summary>
        /// Draws all bubbles
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void DrawBubbles(SpriteBatch spriteBatch)
        {
            Bubbles.ForEach(s => s.Draw(spriteBatch, spriteDict[s.Art].texture));
        }
        /// <summary>
        /// Draws the player
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void DrawPlayers(SpriteBatch spriteBatch)
        {
            player.Draw(spriteBatch, spriteDict[player.Art].texture);
        }

        /// <summary>
        /// DEBUG
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="s"></param>
        /// <param name="col"></param>
        private void DrawCollBox(SpriteBatch spriteBatch, Sprite s, Color col)
        {
            // Draws a small marker scaled by 5 at the sprite's position, then a tinted square
            // whose corner is offset by Size on each axis and whose scale is Size*2, covering the
            // collision circle's bounding square.
            spriteBatch.Draw(black, s.Position, null, Color.Black, 0, Vector2.Zero, 5f, SpriteEffects.None, 0f);
            spriteBatch.Draw(black, s.Position - new Vector2(s.Size), null, col, 0, new Vector2(0, 0), s.Size * 2, SpriteEffects.None, 0f);
        }

        internal void ClearAll()
        {
            // Leaves currentWave, killList and extraEnemies as they are.
            waves.Clear();
            Bubbles.Clear();
            Props.Clear();
            PropsF.Clear();
            TempProps.Clear();
            TempPropsF.Clear();
        }       
        /// <summary>
        /// Moves all objects up.
        /// </summary>
        public void MoveAllUp(Vector2 moveBy)
        {
            // Only the player and bubbles shift; props and enemies keep their positions.
            player.Position += moveBy;
            Bubbles.ForEach(p => p.Position += moveBy);
        }
        /// <summary>
        /// Kills a spcific sprite. If an enemy, checks to see if its the last remaining enemy
        /// in the current wave, and fetches another sprite if possible.
        /// </summary>
        /// <param name="s">Object to kill</param>
        private void Kill(Sprite s)
        {
            if (s is Enemy)
            {
                // Remove returns false for an enemy already gone, so a double kill sends no
                // messages.
                if (currentWave.enemies.Remove((Enemy)s))
                {
                    // The last-enemy message is held back while the player is grabbed.
                    if (currentWave.enemies.Count == 0 && !player.isGrabbed)
                    {
                        MessagePasser.Send(new Message((int)Msgs.lastEnemyDead));
                    }
                    // Sent each time exactly one enemy remains, carrying that enemy; with 3
                    // enemies, the second kill leaves 1 and triggers it.
                    if (currentWave.enemies.Count == 1)
                        MessagePasser.Send(new Message((int)Msgs.speedUp,null, this, currentWave.enemies[0]));
                }
            }
            else if (s is Player) return;//do nothing
            else if (s is Bubble && Bubbles.Remove(s as Bubble)) return;
            else if (!TempProps.Remove(s)) TempPropsF.Remove(s);
        }

        public void SpawnProp(ObjectArt obj, Vector2 pos)
        {
            // Each spawn deep-clones the dictionary template and marks the clone not alive.
            Sprite s = (Sprite)spriteDict[obj].sprite.CloneDeep();
            s.Position = pos;
            s.Alive = false;
            
            // A doodle keeps the texture its clone already carries; every other art takes the
            // dictionary texture.
            if (obj != ObjectArt.doodle)
                s.SpriteTexture = spriteDict[obj].texture;
            Props.Add(s);
        }
        public void SpawnTempProp(ObjectArt obj, Vector2 pos)
        {
            Sprite s = (Sprite)spriteDict[obj].sprite.CloneDeep();
            s.Position = pos;
            s.Alive = false;
            if (obj!=ObjectArt.doodle)
                s.SpriteTexture = spriteDict[obj].texture;
            TempProps.Add(s);
        }
        public void SpawnPropF(ObjectArt obj, Vector2 pos)
        {
            Sprite s = (Sprite)spriteDict[obj].sprite.CloneDeep();
            s.Position = pos;
            s.Alive = false;
            if (obj!=ObjectArt.doodle)
            s.SpriteTexture = spriteDict[obj].texture;
            PropsF.Add(s);
        }
        public void SpawnTempPropF(ObjectArt obj, Vector2 pos)
        {
            Sprite s = (Sprite)spriteDict[obj].sprite.CloneDeep();
            s.Position = pos;
            s.Alive = false;
            // Breath bubbles get random motion: Next(50, 100) gives 50 to 99, so AccVelocity lies
            // between 0.005 and 0.0099; the horizontal speed is -4 to 3; the animation type is a
            // value from 1 to 7.
            if (obj == ObjectArt.bubbleSmallRed || obj == ObjectArt.bubbleSmall)
            {
                s.AccVelocity = HelperMachine.Random.Rand.Next(50, 100) * 0.0001f;
                s.Velocity = new Vector2(HelperMachine.Random.Rand.Next(8) - 4, 0);
                s.SetAnimation((AnimationType)(HelperMachine.Random.Rand.Next(7) + 1), AnimationDir.None);
            }
            if (obj != ObjectArt.doodle)
                s.SpriteTexture = spriteDict[obj].texture;
            TempPropsF.Add(s);
        }

        private void SpawnLeg(ObjectArt obj, Vector2 pos)
        {
            // Legs join the current wave directly, so they count toward Kill's enemy tally.
            Enemy s = (Enemy)spriteDict[obj].sprite.CloneDeep();
            currentWave.enemies.Add(s);
            // Each axis is jittered by -80 to 79 pixels.
            s.Position = pos + new Vector2(HelperMachine.Random.Rand.Next(-80, 80), HelperMachine.Random.Rand.Next(-80, 80));
        }
        private void SpawnBubble(ObjectArt obj, Vector2 pos)
        {
            Bubble s = (Bubble)spriteDict[obj].sprite.CloneDeep();
            s.Position = pos;
            s.Alive = false;
            Bubbles.Add(s);
        }
        private void SetCurrentWave(Wave w)
        {
            // Copies the template list, then replaces each entry with a deep clone, so play never
            // changes the template.
            currentWave = new Wave(w.StartingPoint);
            currentWave.enemies = new List<Enemy>(w.enemies);
            for (int i = 0; i < currentWave.enemies.Count; i++)
            {
                currentWave.enemies[i] = (Enemy)currentWave.enemies[i].CloneDeep();                
            }
            currentWave.sound = w.sound;

            // The boss test reads waves[waveIndex] rather than w, so callers must have waveIndex
            // pointing at w, as every call here does.
            if (waves[waveIndex].boss)
            {
                // A boss wave drops the cloned list and uses the boss's own enemy list.
                currentWave.enemies = boss.bossWave;
            }
            else
            {
                // A wave with enemies announces a respawn and absorbs any queued extra enemies; an
                // empty wave with a sound announces that sound instead, and an empty wave without
                // one does nothing.
                if (currentWave.enemies.Count > 0)
                {
                    MessagePasser.Send(new Message((int)Msgs.respawn));
                    if (extraEnemies.Count > 0)
                    {
                        currentWave.enemies.AddRange(extraEnemies);
                        extraEnemies.Clear();
                    }
                }
                else if (currentWave.sound != String.Empty)
                {
                    // The "revive" comparison ignores case and is sent before the clip message.
                    if (currentWave.sound.ToLower() == "revive")
                        MessagePasser.Send(new Message((int)Msgs.revive, null, this));

                    MessagePasser.Send(new Message((int)Msgs.clipWave, currentWave.sound, this));
                }
            }
        }

        public void FadeOut(int time)
        {
            // Starting from the current filter colour lets a fade that interrupts another continue
            // from where it stood; wantedFade is the target alpha, 255 for black and 0 for clear.
            startFadeColor = filterColor;
            fading = true;
            fadeTime = time;
            wantedFade = 255;
            fadeProgress = 0;
        }
        public void FadeIn(int time)
        {
            startFadeColor = filterColor;
            fading = true;
            fadeTime = time;
            wantedFade = 0;
            fadeProgress = 0;
        }

        /// <summary>
        /// Fade state shared by FadeIn, FadeOut and UpdateFade; filterColor is the black overlay
        /// colour it produces.
        /// </summary>
        private bool fading;
        private int wantedFade;
        private int fadeTime;
        private Color startFadeColor;
        float fadeProgress;
        private Color filterColor;

        public void UpdateFade(int elapsedTime)//fading.
        {
            if (fading)
            {
                // The lerp uses fadeProgress before it is increased, so the first fading frame still
                // shows the start colour.
                filterColor = Color.Lerp(startFadeColor, new Color(0,0,0,wantedFade), fadeProgress);
                // With fadeTime 500 and 16 ms frames, progress grows by 0.032 a frame and passes 1
                // after 32 frames, at 1.024.
                fadeProgress += (float)elapsedTime / (float)fadeTime;
                if (demoEnded)
                {
                    // After the demo ends, listeners get the remaining fraction, 1 - fadeProgress, so
                    // they fade along with the screen.
                    MessagePasser.Send(new Message((int)Msgs.fadeOut, 1-fadeProgress,this));
                }
                // At the end the colour is set to the exact target, because fadeProgress can
                // overshoot 1. The camera speed depends on the direction: 0.03 after a fade-in to
                // clear, 0.3 after a fade-out to black.
                if (fadeProgress>=1)
                {
                    GameState.SetCameraSpeed((wantedFade == 0 ? 0.03f : 0.3f));
                    filterColor = new Color(0, 0, 0, wantedFade);
                    fading = false;
                    fadeProgress = 0;
                    if (demoEnded)
                    {
                        // Plays the trailer once the final fade completes.
                        videoPlayer.Play(trailerVideo);
                    }
                }
            }
        }
        /// <summary>
        /// Set by a wave restart to that wave's starting point; RecCamPosition swaps waves only
        /// once the camera depth is at least this value.
        /// </summary>
        private int restartPoint;
        private bool demoEnded;
        /// <summary>
        /// Self-explanatory.
        /// </summary>
        /// <param name="spriteBatch"></param>
        public void DrawBlackout(SpriteBatch spriteBatch)
        {
        }

        /// <summary>
        /// Checks all collisions between sprites.
        /// </summary>
        private void Collisions()
        {
            #region bubble vs player and enemies
            // Bubble pairs use j > i, so each pair is tested once and both sides get Collide.
            for (int i = 0; i < Bubbles.Count; i++)
            {
                Bubble s = Bubbles[i];
                if (player.Alive && CollisionCheck(s, player))
                {
                    player.Collide(s);
                    s.Collide(player);
                }
                for (int j = i + 1; j < Bubbles.Count; j++)
                {
                    if (CollisionCheck(s, Bubbles[j]))
                    {
                       s.Collide(Bubbles[j]);
                       Bubbles[j].Collide(s);
                    }
                }
            }
            #endregion

            #region Enemy vs Player and bubbles
            for (int i = 0; i < currentWave.enemies.Count; i++)
            {
                // Dead enemies take part in no collisions, on either side of a pair.
                if (!currentWave.enemies[i].Alive) continue;
                    // A grabbed player does not collide with enemies.
                    if (player.Alive && !player.isGrabbed && CollisionCheck(currentWave.enemies[i], player))
                    {
                        player.Collide(currentWave.enemies[i]);
                        currentWave.enemies[i].Collide(player);
                    }
                    for (int j = i + 1; j < currentWave.enemies.Count; j++)
                    {
                        if (!currentWave.enemies[j].Alive) continue;
                        if (CollisionCheck(currentWave.enemies[i], currentWave.enemies[j]))
                        {
                            currentWave.enemies[i].Collide(currentWave.enemies[j]);
                            currentWave.enemies[j].Collide(currentWave.enemies[i]);
                        }
                    }
                    for (int j = 0; j < Bubbles.Count; j++)                    
                    {
                        // Paralyzed frogs skip bubble collisions.
                        if (currentWave.enemies[i].Art == ObjectArt.frog)
                            if (((Frog)currentWave.enemies[i]).paralyzed) continue;
                        if (CollisionCheck(currentWave.enemies[i], Bubbles[j]))
                        {
                            currentWave.enemies[i].Collide(Bubbles[j]);
                            Bubbles[j].Collide(currentWave.enemies[i]);
                        }
                    }
            }
            #endregion

            #region boss vs player, bubbles and enemies
            if (GameState.bossMode && boss.Alive && player.Alive)//booss shoud be alive...
            {
                if (player.Alive && CollisionCheck(boss, player))
                {
                    player.Collide(boss);
                    boss.Collide(player);
                }
                for (int i = 0; i < currentWave.enemies.Count; i++)
                {
                    // Live jellies that are not grabbing are tested against the boss heads; a hit
                    // returns from the whole method, so the remaining enemies skip their boss
                    // check this frame.
                    if (currentWave.enemies[i].Art == ObjectArt.jelly || currentWave.enemies[i].Art == ObjectArt.pJelly)
                        if (currentWave.enemies[i].Alive && !currentWave.enemies[i].isGrabbing)
                            if (boss.CheckBossHeads(currentWave.enemies[i])) return;

                    if (CollisionCheck(boss, currentWave.enemies[i]))
                    {
                        currentWave.enemies[i].Collide(boss);
                        boss.Collide(currentWave.enemies[i]);
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Performs a full collision check on two sprites.
        /// </summary>
        /// <param name="s1">Sprite 1</param>
        /// <param name="s2">sprite 2</param>
        /// <returns></returns>
        private bool CollisionCheck(Sprite s1, Sprite s2)
        {
            // The check runs if either sprite cares about the other; it then compares circles of
            // radius Size using squared distances. Sizes 10 and 15 give rad2 = 25: centres 20
            // apart yield 625 > 400, a hit, while 25 apart yield 625 > 625, which is false, so
            // touching does not count.
            if (s1.CollisionCare(s2) || s2.CollisionCare(s1))
            {
                float rad2 = s1.Size + s2.Size;
                float dx = s1.Position.X - s2.Position.X;
                float dy = s1.Position.Y - s2.Position.Y;
                return ((rad2 * rad2) > (dx * dx + dy * dy));
            }
            return false;
        }
        /// <summary>
        /// Checks all incoming notes for this object manager.
        /// </summary>
        /// <param name="msg"></param>
        public void Receive(Message msg)
        {
            // A message type with no subscribed handler throws KeyNotFoundException.
            receivers[(Msgs)msg.msgType](msg);
        }

        private void RecRestartWave(Message msg)
        {
            // Acts only when extraInfo is true; a non-bool payload makes the cast throw.
            if ((bool)msg.extraInfo)
                {
                    // Rebuilds the current wave from its template and clears extras, bubbles and
                    // temporary props, while the persistent props stay.
                    restartPoint = currentWave.StartingPoint;
                    SetCurrentWave(waves[waveIndex]);
                    extraEnemies.Clear();
                    Bubbles.Clear();
                    TempProps.Clear();
                    TempPropsF.Clear();
                    player.Reset();                    
                }
        }
        private void RecCamPosition(Message msg)
        {
            {
                // The camera position's Y is the depth used for loading and wave changes.
                float camDepth = ((Vector2)msg.extraInfo).Y;
                if (loadGame && camDepth >= loadPosition)
                {
                    // FadeIn sets wantedFade to 0, so this starts the fade only once after the
                    // loaded position is reached.
                    if (wantedFade != 0)
                        FadeIn(500);
                }
                // Advances at most one wave per message; a jump past several starts catches up
                // over the following messages.
                if (camDepth >= waves[waveIndex + 1].StartingPoint)
                {
                    // Progress is saved at each wave boundary, with the depth truncated to an
                    // integer.
                    SaveGame((int)camDepth);
                    // With restartPoint 3000, a camera at 2500 crossing a start at 2400 only
                    // advances the index and keeps the current wave.
                    if (restartPoint <= camDepth)
                        SetCurrentWave(waves[waveIndex += 1]);
                    else
                        waveIndex++;
                }
            }
        }

        private static bool SavePath(out string s)
        {
            // Returns false when the user's documents folder does not exist, in which case saving
            // and loading are skipped; otherwise it creates any missing nested folders and returns
            // the save file's path.
            s = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (Directory.Exists(s))
            {
                s = s + "/My Games";
                if (!Directory.Exists(s)) Directory.CreateDirectory(s);
                s = s + "/Example Studio";
                if (!Directory.Exists(s)) Directory.CreateDirectory(s);
                s = s + "/They Breathe";
                if (!Directory.Exists(s)) Directory.CreateDirectory(s);
                s = s + "/theybreathe.sav";
                return true;
            }
            else return false;
        }

        public void SaveGame(int depth)
        {
            string s;
            if (SavePath(out s))
            {
                XmlWriter writer = XmlWriter.Create(s);
                XmlSerializer serial = new XmlSerializer(typeof(int[]));
                // The record is two integers, depth then frog total, in the order the constructor
                // reads them back; each save overwrites the file.
                int[] gameData = new int[] { depth, GameState.frogsSavedTotal };
                serial.Serialize(writer, gameData);
                writer.Close();
            }
        }

        public void LoadGame()
        {
            loadGame = true;
            // Announces the sounds of the first four waves.
            MessagePasser.Send(new Message((int)Msgs.clipWave, waves[0].sound, this));
            MessagePasser.Send(new Message((int)Msgs.clipWave, waves[1].sound, this));
            MessagePasser.Send(new Message((int)Msgs.clipWave, waves[2].sound, this));
            MessagePasser.Send(new Message((int)Msgs.clipWave, waves[3].sound, this));
            GameState.frogsSavedTotal = savedFrogs;
            foreach (var wave in waves)
            {
                // Finds the first wave at or beyond the saved depth, or the boss wave, then steps
                // back one and keeps going back past empty waves until it finds one with enemies
                // or reaches index 0. With starts 0, 1000, 2000 and 3000 and a saved depth of
                // 2500, index 3 matches, so temp is 2; if wave 2 has enemies, play resumes there
                // with loadPosition 2000.
                if (wave.StartingPoint >= savedDepth || wave.boss)
                {
                    int temp = waves.IndexOf(wave) - 1;
                    while (waves[temp].enemies.Count == 0 && temp > 0) { temp--; }
                    waveIndex = temp;
                    loadPosition = waves[temp].StartingPoint;
                    break;
                }
            }
        }

        private void RecSpawnProp(Message msg)
        {
            // The payload is a pair of art key and position; the prop goes to TempProps.
            SpawnTempProp(((BasicParts.Tuple<ObjectArt, Vector2>)msg.extraInfo).Item1,
                          ((BasicParts.Tuple<ObjectArt, Vector2>)msg.extraInfo).Item2);
        }
        private void RecSpawnPropF(Message msg)
        {
            // Same payload as RecSpawnProp, but the prop goes to the foreground temporary list.
            SpawnTempPropF(((BasicParts.Tuple<ObjectArt, Vector2>)msg.extraInfo).Item1,
                          ((BasicParts.Tuple<ObjectArt, Vector2>)msg.extraInfo).Item2);
        }
        private void BossStart(Message msg)
        {
        }
        private void RecBreatheBubble(Message msg)
        {
            SpawnTempPropF(ObjectArt.bubbleSmall, ((Vector2)msg.extraInfo));
        }
        private void RecBreatheBubbleRed(Message msg)
        {
            SpawnTempPropF(ObjectArt.bubbleSmallRed, ((Vector2)msg.extraInfo));
        }
        private void RecSpawnSplash(Message msg)
        {
            // Besides the splash prop, it requests a screen shake of 0.5 and a flash of 500.
            SpawnTempPropF(ObjectArt.splash, ((Vector2)msg.extraInfo));
            MessagePasser.Send(new Message((int)Msgs.screenShake, 0.5f, this));
            MessagePasser.Send(new Message((int)Msgs.screenFlash, 500, this));//send to overlaymachine
        }
        private void RecSpawnHealthBubble(Message msg)
        {
            SpawnBubble(ObjectArt.bubbleMedium, ((Vector2)msg.extraInfo));
        }
        private void RecSpawnPoisonBubble(Message msg)
        {
            SpawnBubble(ObjectArt.bubblePoison, ((Vector2)msg.extraInfo));
        }
        private void RecSpawnPoisonBubbleBig(Message msg)
        {
            SpawnBubble(ObjectArt.bubblePoisonBig, ((Vector2)msg.extraInfo));
        }
        private void RecKillMe(Message msg)
        {
            // Queued rather than removed at once; the queue is drained at the end of Update.
            killList.Add((Sprite)msg.extraInfo);
        }

        private void RecDeath(Message msg)
        {
            // The payload is the dying sprite; a big bubble appears at its position.
            SpawnBubble(ObjectArt.bubbleBig, ((Sprite)msg.extraInfo).Position);
        }
        private void RecDropLegs(Message msg)
        {
            // Four legs, each with its own random offset.
            for (int i = 0; i < 4; i++)
                SpawnLeg(ObjectArt.jellyLeg, ((Vector2)msg.extraInfo));
        }
        private void RecSpawnWRings(Message msg)
        {
            // The rings sit 15 pixels above the given point, while the mini rings use it
            // unchanged.
            SpawnTempPropF(ObjectArt.waterRings, ((Vector2)msg.extraInfo) + new Vector2(0, -15));
        }
        private void RecSpawnWRingsMini(Message msg)
        {
            SpawnTempPropF(ObjectArt.waterRingsMini, ((Vector2)msg.extraInfo) + new Vector2(0, 0));
        }

        private void SpawnFrogs(Message msg)
        {
            // Saves depth 0 while keeping the frog total.
            SaveGame(0);

            // One frog per saved frog, with even indices mirrored; each is killed at once and
            // placed at an x from 200 to 1079 and a y of -50000.
            for (int i = 0; i < GameState.frogsSavedTotal; i++)
            {
                Enemy f = (Enemy)spriteDict[ObjectArt.frog].sprite.CloneDeep();
                if (i % 2 == 0)
                    f.Mirror = SpriteEffects.FlipHorizontally;
                currentWave.enemies.Add(f);
                ((Frog)f).Die();
                f.Position = new Vector2(HelperMachine.Random.Rand.Next(880)+200, -50000);
            }
        }

        private void RecAddEnemy(Message msg)
        {
            // The payload is an art key; the clone waits in extraEnemies until SetCurrentWave adds
            // it.
            extraEnemies.Add((Enemy)spriteDict[(ObjectArt)msg.extraInfo].sprite.CloneDeep());
        }
    }
}
