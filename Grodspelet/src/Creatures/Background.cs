/*
 * Parallax image for the background that also carries its texture, with position and size passed
 * to the base class.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Grodspelet.Creatures
{
    class Background : ParallaxMachine.Image
    {
        public Texture2D SpriteTexture { get; protected set; }

        public Background(Vector2 position, Point size, Texture2D texture) : base(position.X, position.Y, size.X, size.Y)
        {
            this.SpriteTexture = texture;
        }
    }
}
