using System;
using Microsoft.Xna.Framework.Graphics;

namespace Grodspelet.Screens
{
    /// <summary>
    /// A screen on the game's stack; Update returns true when the screen is finished.
    /// </summary>
    interface IScreen : IDisposable
    {
        bool Active { get; set; }
        bool Update(int elapsedTime);
        void Render(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice);
    }
}
