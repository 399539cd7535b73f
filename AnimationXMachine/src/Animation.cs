/*
 * Cuts a sprite sheet into equally sized source rectangles, row by row, and steps through them on
 * a timer. Update accumulates elapsed time and advances the index that GetFrame reads.
 * ResetFrameTime and SetFrameTime rewind or copy that timing state, and Clone rebuilds the
 * animation from the stored layout.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AnimationXMachine
{
    public class Animation
    {
        public Texture2D Texture { get; private set; }
        private int frameIndex;
        private int frameDelay;
        private int frameTimer;

        private readonly List<Rectangle> animationFrames;
        public bool IsLooping { get; private set; }
        public bool Finished { get; private set; }
        private int lines;
        private Point startPoint;
        private string texturePath;
        public Vector2 Origin { get; private set; }

        public Animation(
            int frameDelay,
            int numberOfFrames,
            int height, int width, int lines,
            Point startPoint,
            string texturePath,
            Texture2D texture, bool isLooping)
        {
            frameIndex = 0;
            frameTimer = 0;
            this.frameDelay = frameDelay;
            animationFrames = new List<Rectangle>(numberOfFrames * lines);
            this.lines = lines;
            // Stored before the loop moves the parameter copy of this Point, so Clone rebuilds
            // from the original corner.
            this.startPoint = startPoint;
            this.texturePath = texturePath;
            Texture = texture;
            IsLooping = isLooping;

            // With a start of (0,0), 32x32 frames, 3 frames and 2 lines, the frames sit at x 0,
            // 32, 64 on y 0, then at the same x values on y 32.
            for (var j = 0; j < lines; j++)
            {
                for (var i = 0; i < numberOfFrames; i++)
                {
                    animationFrames.Add(new Rectangle(startPoint.X, startPoint.Y, width, height));
                    startPoint.X += width;
                }

                startPoint.Y = startPoint.Y + height;
                startPoint.X -= width * numberOfFrames;
            }
            // Needs at least one frame, or the index throws. A start of (64,0) with 32x32 frames
            // gives an origin of (80,16).
            Origin = new Vector2(animationFrames[0].Center.X, animationFrames[0].Center.Y);
        }

        public bool Update(int elapsedTime)
        {
            // Time beyond frameDelay is dropped. With a delay of 100 and steps of 40, the third
            // call reaches 120, advances one frame and resets the timer to 0.
            if (!((frameTimer += elapsedTime) >= frameDelay))
                return false;
            frameTimer = 0;
            // True marks a completed pass. A non-looping animation holds its last frame and
            // returns true again after every later delay.
            if (frameIndex == animationFrames.Count - 1)
            {
                if (IsLooping)
                    frameIndex = 0;
                return true;
            }

            frameIndex++;
            return false;
        }

        public void ResetFrameTime()
        {
            frameIndex = 0;
            frameTimer = 0;
        }

        /// <summary>
        /// The other animation's index must fit within this frame list, or GetFrame throws.
        /// </summary>
        public void SetFrameTime(Animation anim)
        {
            frameIndex = anim.frameIndex;
            frameTimer = anim.frameTimer;
        }

        public Microsoft.Xna.Framework.Rectangle GetFrame
        {
            get { return animationFrames[frameIndex]; }
        }

        public bool LastFrame { get { return frameIndex == animationFrames.Count - 1; } }

        public int AnimationLength { get { return animationFrames.Count * frameDelay; } }

        /// <summary>
        /// For example, 250 against 5 frames of 100 gives 0.5.
        /// </summary>
        public float AnimationDistance(float comparison)
        {
            return comparison / (animationFrames.Count * frameDelay);
        }

        public object Clone()
        {
            return new Animation(frameDelay, animationFrames.Count / lines, animationFrames[0].Height, animationFrames[0].Width, lines, startPoint, texturePath, Texture, IsLooping);
        }
    }
}
