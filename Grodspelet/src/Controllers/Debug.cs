/*
 * Measures frames per second and the lowest per-second count seen, and draws both with any extra
 * text. Update must run once per frame with elapsed milliseconds; each full accumulated second
 * closes one count.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using MessageMachine;
using Grodspelet.Creatures;
using Grodspelet.World;

namespace Grodspelet.Controllers
{
    class Debug : ISubscriber
    {
        private int fpsTick;
        private int fpsTimer;
        private int fpsLastTick;
        private int fpsMinTick;

        private SpriteFont font;
        private Vector2 outputPos;
        private Color outputColor;
        private string output;

        public Debug(SpriteFont font, Vector2 outputPos, Color outputColor)
        {
            this.font = font;
            this.outputPos = outputPos;
            this.outputColor = outputColor;

            // Starting at Int32.MaxValue lets the first finished second set the minimum; until
            // then that value is shown.
            fpsMinTick = Int32.MaxValue;
            fpsTick = fpsTimer = 0;
            fpsLastTick = 0;

            MessagePasser.Subscribe((int)Msgs.outputDebugMessage, this);
        }

        public void Update(int elapsedMS)
        {
            fpsTick++;
            fpsTimer += elapsedMS;
            if (fpsTimer >= 1000)
            {
                // Subtracting rather than zeroing carries leftover time into the next window.
                fpsTimer -= 1000;
                fpsLastTick = fpsTick;
                fpsTick = 0;
                if (fpsLastTick < fpsMinTick)
                    fpsMinTick = fpsLastTick;
            }
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.DrawString(font, "FPS: " + fpsLastTick + "\nMin FPS: " + fpsMinTick + output, outputPos, outputColor);
            // Extra text is drawn once, then cleared.
            output = "";
        }

        public void Receive(Message msg)
        {
        }
    }
}
