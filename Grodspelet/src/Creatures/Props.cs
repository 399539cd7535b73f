/*
 * A Sprite that shifts opposite to camera movement, scaled by its layer's speed, with separate
 * switches for each axis, to create depth. The two Parallax overloads do the same work for XNA's
 * Vector2 and for BasicParts.Vector2. layer must be assigned before Parallax is called.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using ParallaxMachine;

namespace Grodspelet.Creatures
{
    class Props : Sprite
    {
        public Layer layer;

        /// <summary>
        /// parallaxing turns off both axes at once; parallaxingX and parallaxingY only take effect
        /// while it is true.
        /// </summary>
        public bool parallaxing = true;
        public bool parallaxingX = true;
        public bool parallaxingY = true;

        public Props(ObjectArt art, Vector2 position, Texture2D texture, float depth)
            : base(art, position, texture, depth) { }

        public void Parallax(Vector2 camMove)
        {
            if (parallaxing)
            {
                if (parallaxingX)
                {
                    // For example, a layer speed of 0.5 and a camera move of 10 shift X by -5, so
                    // slower layers appear farther away.
                    Position.X -= layer.speed.X * camMove.X;
                }
                if (parallaxingY)
                {
                    Position.Y -= layer.speed.Y * camMove.Y;
                }
            }
        }

        public void Parallax(BasicParts.Vector2 camMove)
        {
            if (parallaxing)
            {
                if (parallaxingX)
                {
                    Position.X -= layer.speed.X * camMove.X;
                }
                if (parallaxingY)
                {
                    Position.Y -= layer.speed.Y * camMove.Y;
                }
            }
        }
    }
}
