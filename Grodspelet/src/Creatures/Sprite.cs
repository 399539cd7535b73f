/*
 * Base drawable object: holds position, velocity and rendering values, moves by velocity, and
 * plays animations stored per AnimationType and AnimationDir. Each Update gives small bubbles
 * upward acceleration and moves the sprite unless its position is locked. DetermineAnimation then
 * applies any queued type, and the current animation advances. When that animation reports it is
 * done, AnimationFinished runs and AnimationSequences may chain to a follow-up type.
 * ClampToBorders keeps sprites within 200 pixels of the screen, or above the boss floor in boss
 * mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MessageMachine;
using Grodspelet.World;
using HelperMachine;
using AnimationXMachine;
using EasyConfig;

namespace Grodspelet.Creatures
{
    public class Sprite : ISubscriber, IAnimatable, IAttribute
    {
        /// <summary>
        /// Converts velocity into movement: a velocity of 5 with elapsedTime 16 moves 5 * 16 * 0.02
        /// = 1.6 pixels.
        /// </summary>
        const float slowdown = .02f;
        /// <summary>
        /// Left and top limits sit 200 pixels beyond the screen; the static constructor computes
        /// the right and bottom limits from the screen size.
        /// </summary>
        public const float MAX_POS_LEFT = -200, MAX_POS_UP = -200;
        public static readonly float MAX_POS_RIGHT;
        public static readonly float MAX_POS_DOWN;
        public static float SurfacePos;
        public ObjectArt Art;
        public Texture2D SpriteTexture;
        public Color GlowColor;
        public Color Tint;
        public Vector2 Position;
        public float Size { get; set; }
        public float AccVelocity { get; set; }
        public float Scale { get; set; }
        public float Depth { get; set; }
        public bool Luminous { get; set; }
        public float GlowSize { get; set; }
        /// <summary>
        /// Last nonzero Velocity, recorded only by the two-argument UpdatePosition; Init seeds it
        /// with a small rightward vector.
        /// </summary>
        public Vector2 lastVel { get; set; }
        public Vector2 Velocity;
        public bool Alive { get; set; }
        /// <summary>
        /// When set, Update skips UpdatePosition but still advances the animation.
        /// </summary>
        public bool lockPosition;
        public SpriteEffects Mirror;

        /// <summary>
        /// Type queued by SetNextAnimType and consumed by the next DetermineAnimation; None means
        /// keep the current type.
        /// </summary>
        protected AnimationType nextAnimType;
        /// <summary>
        /// A type may lack some directions; SetAnimation then falls back to AnimationDir.None for
        /// that type.
        /// </summary>
        protected Dictionary<AnimationType, Dictionary<AnimationDir, Animation>> Animations { get; private set; }
        /// <summary>
        /// Maps an animation type to the type that follows it once it finishes.
        /// </summary>
        public Dictionary<AnimationType, AnimationType> AnimationSequences { get; private set; }
        public AnimationType CurrentAnimationType { get; private set; }
        public AnimationDir CurrentAnimationDir { get; private set; }

        /// <summary>
        /// These accessors index the current type and direction directly, so both must exist in
        /// Animations or the indexer throws KeyNotFoundException.
        /// </summary>
        public bool LastAnimationFrame { get { return Animations[CurrentAnimationType][CurrentAnimationDir].LastFrame; } }

        public Rectangle GetAnimationFrame()
        {
            return Animations[CurrentAnimationType][CurrentAnimationDir].GetFrame;
        }

        public Texture2D GetAnimationTexture()
        {
            return Animations[CurrentAnimationType][CurrentAnimationDir].Texture;
        }

        public Vector2 Origin { get { return Animations[CurrentAnimationType][CurrentAnimationDir].Origin; } }

        /// <summary>
        /// Null dictionaries become empty ones; the current type starts as the first registered
        /// type, or None when there is none, with direction None.
        /// </summary>
        public Sprite(ObjectArt art, Vector2 position, float size, Color tint, float scale, float depth, bool luminous, float glowSize, bool alive, Vector2 velocity, Dictionary<AnimationType, Dictionary<AnimationDir, Animation>> animations, Dictionary<AnimationType, AnimationType> animSequences)
        {
            this.Art = art;
            this.Alive = alive;
            this.Position = position;
            this.Size = size;
            this.Tint = tint;
            this.Scale = scale;
            this.Depth = depth;
            this.Luminous = luminous;
            this.GlowSize = glowSize;
            this.Alive = alive;
            this.Velocity = velocity;
            this.Animations = animations != null ? animations : new Dictionary<AnimationType, Dictionary<AnimationDir, Animation>>();
            this.AnimationSequences = animSequences != null ? animSequences : new Dictionary<AnimationType, AnimationType>();
            this.CurrentAnimationType = Animations.Count == 0 ? AnimationType.None : Animations.First().Key;
            this.CurrentAnimationDir = AnimationDir.None;
            Init();
        }

        /// <summary>
        /// Leaves Animations and AnimationSequences null until AddAnimation creates them; Size is
        /// half the texture height, e.g. 64 for a 128-pixel texture.
        /// </summary>
        public Sprite(ObjectArt art, Vector2 position, Texture2D texture, float depth)
        {
            this.Art = art;
            this.SpriteTexture = texture;
            this.Position = position;
            this.Alive = true;
            this.Tint = Color.White;
            this.Scale = 1.0f;
            this.Depth = depth;
            this.Size = texture.Height * 0.5f;
            Init();
        }

        public Sprite() { }

        /// <summary>
        /// Reads unprefixed keys and replaces both animation dictionaries with empty ones, so
        /// animations have to be added after Setup.
        /// </summary>
        public virtual void Setup(EasyConfig.SettingsGroup sg)
        {
            try
            {
                Position = Vector2.Zero;
                Size = sg.Settings["fSize"].GetValueAsFloat();
                Tint = Converters.ColorFromInt4(sg.Settings["i4Tint"].GetValueAsIntArray());
                Scale = sg.Settings["fScale"].GetValueAsFloat();
                Depth = sg.Settings["fDepth"].GetValueAsFloat();
                Luminous = sg.Settings["luminous"].GetValueAsBool();
                GlowSize = sg.Settings["fGlowSize"].GetValueAsFloat();
                Alive = true;
                Velocity = Converters.Vector2FromInt2(sg.Settings["i2Velocity"].GetValueAsIntArray());
                Animations = new Dictionary<AnimationType, Dictionary<AnimationDir, Animation>>();
                AnimationSequences = new Dictionary<AnimationType, AnimationType>();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Run by both populated constructors, but not by the parameterless one or by Setup.
        /// </summary>
        public virtual void Init()
        {
            lastVel = new Vector2(0.1f,0);
            GlowColor = Color.White;
        }

        public virtual void Update(int elapsedTime)
        {
            // Screen Y grows downward, so lowering Velocity.Y by AccVelocity each update makes
            // small bubbles rise faster and faster.
            if (Art == ObjectArt.bubbleSmall || Art == ObjectArt.bubbleSmallRed)
            {
                Velocity.Y -= AccVelocity * elapsedTime;
            }
            if(!lockPosition)
                UpdatePosition(elapsedTime);
            // The queued type is applied before frames advance, so the new animation's first step
            // happens in this same update.
            DetermineAnimation();
            UpdateAnimation(elapsedTime);
        }

        public void UpdateAnimation(int elapsedTime)
        {
            // When Animation.Update returns true, AnimationFinished runs while the finishing type
            // is still current, and only then is any sequence chained.
            if (CurrentAnimationType != AnimationType.None && Animations[CurrentAnimationType][CurrentAnimationDir].Update(elapsedTime))
            {
                AnimationFinished();
                if (AnimationSequences.ContainsKey(CurrentAnimationType))
                {
                    SetAnimation(AnimationSequences[CurrentAnimationType], FindAnimationDir());
                }
            }
        }

        public virtual void AnimationFinished() { }

        public virtual void Draw(SpriteBatch spriteBatch, Texture2D texture)
        {
            Draw(spriteBatch,texture,Tint,0);
        }

        public void Draw(SpriteBatch spriteBatch, Texture2D texture, Color tint, float angle)
        {
            // With an active animation the passed texture is ignored and the current frame is
            // drawn from the animation's own texture; otherwise the whole passed texture is drawn
            // centered on Position.
            if (CurrentAnimationType != AnimationType.None)
            {
                spriteBatch.Draw(Animations[CurrentAnimationType][CurrentAnimationDir].Texture, Position, Animations[CurrentAnimationType][CurrentAnimationDir].GetFrame, tint, angle, Origin, Scale, Mirror, Depth);
            }
            else
            {
                spriteBatch.Draw(texture, Position, null, tint, angle, 
                    new Vector2(texture.Width * 0.5f, texture.Height * 0.5f), Scale, Mirror,
                    Depth);
            }
        }

        public virtual void UpdatePosition(int elapsedTime)
        {
            Position += Velocity * elapsedTime * slowdown;
        }

        /// <summary>
        /// Moves by the argument, but copies the sprite's own Velocity field into lastVel when that
        /// field is nonzero.
        /// </summary>
        public virtual void UpdatePosition(int elapsedTime, Vector2 velocity)
        {
            Position += velocity * elapsedTime * slowdown;
            if (this.Velocity.Length() != 0)
            {
                lastVel = this.Velocity;
            }
        }

        /// <summary>
        /// Pins the position at each limit and zeroes the velocity on that axis; the two fast moose
        /// arts also lose the other axis's velocity, so they stop completely at a border.
        /// </summary>
        protected void ClampToBorders()
        {
            if (Position.X < MAX_POS_LEFT)
            {
                Position.X = MAX_POS_LEFT;
                Velocity.X = 0;
                if (Art == ObjectArt.fastMoose || Art == ObjectArt.fastPMoose)
                    Velocity.Y = 0;
            }
            else if (Position.X > MAX_POS_RIGHT)
            {
                Position.X = MAX_POS_RIGHT;
                Velocity.X = 0;
                if (Art == ObjectArt.fastMoose || Art == ObjectArt.fastPMoose)
                    Velocity.Y = 0;
            }
            if (Position.Y < MAX_POS_UP)
            {
                Position.Y = MAX_POS_UP;
                Velocity.Y = 0;
                if (Art == ObjectArt.fastMoose || Art == ObjectArt.fastPMoose)
                    Velocity.X = 0;
            }
            // In boss mode the floor level, measured up from the screen bottom, replaces
            // MAX_POS_DOWN; screen height 720 with floorLevel 100 pins Y at 620.
            if ( GameState.bossMode )
            {
                if ( Art == ObjectArt.doodle )
                {
                    // Special case to make sure Doodle lands on platforms
                    if ( Position.Y > Grodspelet.ScreenBounds.Height - ObjectManager.boss.floorLevel && !( ( Player )this ).isGrabbed )
                    {
                        // Reached only for doodle art, which is cast to Player, so a doodle sprite
                        // must be a Player; while grabbed it can pass below the floor.
                        Position.Y = Grodspelet.ScreenBounds.Height - ObjectManager.boss.floorLevel;
                        Velocity.Y = 0;
                    }
                }
                else if ( Position.Y > Grodspelet.ScreenBounds.Height - ObjectManager.boss.floorLevel )
                {
                    Position.Y = Grodspelet.ScreenBounds.Height - ObjectManager.boss.floorLevel;
                    Velocity.Y = 0;
                }
            }
            else if (Position.Y > MAX_POS_DOWN)
            {
                Position.Y = MAX_POS_DOWN;
                Velocity.Y = 0;
                if (Art == ObjectArt.fastMoose || Art == ObjectArt.fastPMoose)
                    Velocity.X = 0;
            }
        }

        public virtual void Collide(Sprite s)
        {

        }

        public virtual bool CollisionCare(Sprite s)
        {
            // Doodle and both small bubble arts return false; every other art returns true.
            return this.Art != ObjectArt.doodle && this.Art != ObjectArt.bubbleSmall && this.Art != ObjectArt.bubbleSmallRed;
        }

        /// <summary>
        /// Sends identityRemove with this sprite as both payload and sender so listeners can drop
        /// it; this base version always returns true.
        /// </summary>
        public virtual bool Die()
        {
            Alive = false;
            MessagePasser.Send(new Message((int)Msgs.identityRemove, this, this));
            return true;
        }

        public virtual void Receive(Message msg)
        {

        }

        /// <summary>
        /// Selects the first type and that type's first direction; an empty dictionary gives None
        /// for both.
        /// </summary>
        public void SetAllAnimations(Dictionary<AnimationType, Dictionary<AnimationDir, Animation>> dict)
        {
            Animations = dict;
            this.CurrentAnimationType = Animations.Count == 0 ? AnimationType.None : Animations.First().Key;
            this.CurrentAnimationDir = Animations.Count == 0 ? AnimationDir.None : Animations[CurrentAnimationType].FirstOrDefault().Key;
        }

        /// <summary>
        /// Dictionary.Add throws if the type is already present, and First throws if the given
        /// dictionary is empty.
        /// </summary>
        public void AddAnimations(AnimationType type, Dictionary<AnimationDir, Animation> dict)
        {
            Animations.Add(type, dict);
            CurrentAnimationType = type;
            this.CurrentAnimationDir = Animations[type].First().Key;
        }

        /// <summary>
        /// Creates both dictionaries on first use, then makes the new animation current; adding the
        /// same type and direction twice throws from Dictionary.Add.
        /// </summary>
        public void AddAnimation(AnimationType type, AnimationDir dir, Animation animation)
        {
            if (Animations == null)
            {
                Animations = new Dictionary<AnimationType, Dictionary<AnimationDir,Animation>>();
                AnimationSequences = new Dictionary<AnimationType, AnimationType>();
            }
            if (!Animations.ContainsKey(type))
            {
                Animations.Add(type, new Dictionary<AnimationDir, Animation>());
            }
            CurrentAnimationType = type;
            this.CurrentAnimationDir = dir;
            Animations[type].Add(dir, animation);
        }

        public void AddAnimation(AnimationType type, AnimationDir dir, int frameDelay, int numberOfFrames, int height, int width, int lines, Point startPoint, String texturePath, bool isLooping)
        {
            // The texture is loaded through the content manager from the same path that is stored
            // in the Animation.
            AddAnimation(type, dir, new Animation(frameDelay, numberOfFrames, height, width, lines, startPoint, texturePath, Grodspelet.content.Load<Texture2D>(texturePath), isLooping));
        }


        public void AddAnimation(Int32 type, Int32 frameDelay, Int32 numberOfFrames, Int32 height, Int32 width, Int32 lines, Point startPoint, String texturePath, Texture2D texture)
        {
            throw new NotImplementedException("Implements a different version of AddAnimation");
        }

        public void RemoveAnimation(Int32 type)
        {
            Animations.Remove((AnimationType)type);
        }

        /// <summary>
        /// Switches only the type and keeps the current direction; returns false for a type that is
        /// not registered.
        /// </summary>
        public bool SetAnimation(Int32 type)
        {
            if (Animations.ContainsKey((AnimationType)type))
            {
                CurrentAnimationType = (AnimationType)type;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// For the current type, a new direction takes over the frame timing through SetFrameTime
        /// instead of restarting. A new type resets its frame time and uses direction None when the
        /// requested one is missing. Returns false for an unknown type, or for the current type
        /// when it lacks the direction.
        /// </summary>
        public virtual bool SetAnimation(AnimationType type, AnimationDir dir)
        {
            if (type == CurrentAnimationType)
            {
                if (dir == CurrentAnimationDir)
                {
                    return true;
                }
                else if (Animations[type].ContainsKey(dir))
                {
                    Animations[type][dir].SetFrameTime(Animations[type][CurrentAnimationDir]);
                    CurrentAnimationDir = dir;
                    return true;
                }
            }
            else if (Animations.ContainsKey(type))
            {
                if (!Animations[type].ContainsKey(dir))
                {
                    dir = AnimationDir.None;
                }
                Animations[type][dir].ResetFrameTime();
                CurrentAnimationType = type;
                this.CurrentAnimationDir = dir;
                return true;
            }
            return false;
        }

        public virtual IAttribute CloneDeep()
        {
            // Clones each Animation but passes the same AnimationSequences dictionary;
            // SpriteTexture, Mirror and lockPosition are not copied, and the clone starts on the
            // first type with direction None.
            return new Sprite(Art, Position, Size, Tint, Scale, Depth, Luminous, GlowSize, Alive, Velocity, CloneAnimations(), AnimationSequences);
        }

        protected Dictionary<AnimationType, Dictionary<AnimationDir, Animation>> CloneAnimations()
        {
            var temp = new Dictionary<AnimationType, Dictionary<AnimationDir, Animation>>(Animations.Count);
            foreach (var type in Animations)
            {
                temp.Add(type.Key, new Dictionary<AnimationDir, Animation>());
                foreach (var dir in type.Value)
                {
                    temp[type.Key].Add(dir.Key, dir.Value.Clone() as Animation);
                }
            }
            return temp;
        }

        /// <summary>
        /// True when the sprite's Size-wide extent lies entirely outside the screen on any side;
        /// Size 40 at Y = -25 gives -25 + 20 = -5 &lt; 0, so the sprite counts as off-screen.
        /// </summary>
        public bool CheckScreenBounds()
        {
            // Should the sprite be removed?
            return Position.Y - Size / 2f > Grodspelet.ScreenBounds.Bottom || // Underneath of screen
                Position.Y + Size / 2f < 0 || // Above hole screen
                Position.X - Size / 2f > Grodspelet.ScreenBounds.Right || // Right of screen
                Position.X + Size / 2f < 0; // Left of screen
        }

        /// <summary>
        /// The limits are read from Grodspelet.ScreenBounds once, when Sprite is first used.
        /// </summary>
        static Sprite()
        {
            Rectangle screenBounds = Grodspelet.ScreenBounds;
            MAX_POS_RIGHT = screenBounds.Right + 200;
            MAX_POS_DOWN = Grodspelet.ScreenBounds.Bottom + 200;
        }

        protected virtual void DetermineAnimation()
        {
            // With nothing queued, this reapplies the current type so that a newly found direction
            // can still take effect.
            SetAnimation(nextAnimType != AnimationType.None ? nextAnimType : CurrentAnimationType, FindAnimationDir());
            nextAnimType = AnimationType.None;
        }

        protected virtual AnimationDir FindAnimationDir()
        {
            return AnimationDir.None;
        }

        public virtual void SetNextAnimType(AnimationType type)
        {
            //If the arguments animationtype exist in this sprite and the current animationtype is not "death"
            if (Animations.ContainsKey(type) && this.CurrentAnimationType != AnimationType.Death)
            {
                nextAnimType = type;
            }
        }
    }
}
