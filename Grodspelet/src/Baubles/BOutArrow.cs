/*
 * Draws an indicator for a sprite that has left the visible screen. The arrow sits at the nearest
 * point 20 pixels inside the screen edge and is rotated along the line from the sprite to that
 * point. The class holds only a texture and a tint, set by the constructor or by Setup, which
 * loads the texture through the game's content manager. Every other IBauble member does nothing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using MessageMachine;
using HelperMachine;
using Grodspelet.Creatures;
using EasyConfig;
using Grodspelet.World;

namespace Grodspelet.Baubles
{
    class BOutArrow : IBauble
    {
        Texture2D arrowTexture;
        Color arrowTint;

        public BOutArrow(Texture2D arrowTexture, Color arrowTint)
        {
            this.arrowTexture = arrowTexture;
            this.arrowTint = arrowTint;
            this.Init();
        }

        public BOutArrow() { }

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            arrowTexture = Grodspelet.content.Load<Texture2D>(sg.Settings["BOutArrow_sArrowTexture"].GetValueAsString());
            arrowTint = Converters.ColorFromInt4(sg.Settings["BOutArrow_i4ArrowTint"].GetValueAsIntArray());
        }

        public void Init()
        {
        }

        public void SetupSprites(Dictionary<ObjectArt, DictEntry> spriteDict)
        {

        }

        public void Update(int elapsedTime, MovableSprite s)
        {

        }

        public void Draw(SpriteBatch spriteBatch, MovableSprite s)
        {
            // CheckScreenBounds is true only when the sprite lies fully outside the screen, and no
            // arrow is shown while the boss is dying.
            if (s.CheckScreenBounds() && ! GameState.BossIsDying)
            {
                // Skips dead sprites, and grabbed sprites that are below the bottom edge.
                if (! (s.isGrabbed && s.Position.Y > Grodspelet.ScreenBounds.Height) && s.Alive)
                {
                    // Clamping each axis to a 20-pixel margin puts the arrow on the inner edge
                    // nearest the sprite; for example, on an 800-wide screen a sprite at X = 900
                    // gives an arrow X of 780.
                    Vector2 arrowPos = new Vector2(MathHelper.Clamp(s.Position.X, 20, Grodspelet.ScreenBounds.Width - 20), 
                        MathHelper.Clamp(s.Position.Y, 20, Grodspelet.ScreenBounds.Height - 20));
                    // Only the signs of this vector, which points from the sprite toward the
                    // arrow, are used to pick the quadrant.
                    Vector2 normDiff = Vector2.Normalize(arrowPos - s.Position);
                    // Atan of |dy|/|dx| gives a reference angle between 0 and π/2, and the
                    // branches below turn it into a full-circle angle with Y pointing down. For
                    // example, a sprite at (900, 300) gives an arrow at (780, 300), a reference
                    // angle of 0 and, since X is negative, π − 0 = π.
                    float angle = (float)Math.Atan(Math.Abs(s.Position.Y - arrowPos.Y) / Math.Abs(s.Position.X - arrowPos.X));
                    if (normDiff.X < 0)
                    {
                        if (normDiff.Y < 0)
                        {
                            angle = (float)Math.PI + angle;
                        }
                        else
                        {
                            angle = (float)Math.PI - angle;
                        }
                    }
                    else if (normDiff.Y < 0)
                    {
                        angle = 2 * (float)Math.PI - angle;
                    }
                    // An origin at the texture's left-middle makes it rotate about arrowPos and
                    // extend from there along the angle.
                    spriteBatch.Draw(arrowTexture, arrowPos, null, arrowTint, angle, new Vector2(0, arrowTexture.Bounds.Center.Y), 1, SpriteEffects.None, 0);
                }
            }
        }

        public void SetAnimation(AnimationType type, AnimationDir dir)
        {

        }

        public void SetNextAnimType(AnimationType type)
        {

        }

        public void Receive(Message msg)
        {

        }


        public IAttribute CloneDeep()
        {
            // The copy shares the same texture reference and tint.
            return new BOutArrow(arrowTexture, arrowTint);
        }
    }
}
