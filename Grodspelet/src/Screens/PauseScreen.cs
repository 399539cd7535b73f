/*
 * Runs a pause screen driven by input messages. The constructor binds Escape and the Start button
 * to pause, and Q and the Y button to quitToMain. Receive flips the flag that Update returns on
 * each pause message whose payload is true, and sends MAIN on quitToMain. Render only clears the
 * screen to gray, and Dispose removes the subscriptions for both message types.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using MessageMachine;
using InputXMachine;
using HelperMachine;
using Grodspelet.World;

namespace Grodspelet.Screens
{
    class PauseScreen : IScreen, ISubscriber, IDisposable
    {
        #region IScreen Members

        public bool Active { get; set; }

        bool quit;

        public PauseScreen()
        {
            InputWin.AddKey(Keys.Escape, (int)Msgs.pause, this);
            InputWin.AddKey(Keys.Q, (int)Msgs.quitToMain, this);
            Input360.AddPadButton(Buttons.Start, (int)Msgs.pause, this);
            Input360.AddPadButton(Buttons.Y, (int)Msgs.quitToMain, this);
            
            Active = true;
            // Starts true, so the first pause message makes Update return false.
            quit = true;
        }

        public bool Update(int elapsedTime)
        {
            return quit;
        }

        public void Render(SpriteBatch spriteBatch, GraphicsDevice graphicsDevice)
        {
            graphicsDevice.Clear(Color.Gray);

            spriteBatch.Begin();

            spriteBatch.End();
        }

        #endregion

        #region ISubscriber Members

        public void Receive(Message msg)
        {
            if (Active)
            {
                // Both messages must carry a bool, and any other payload throws on the cast.
                // Receive does nothing while Active is false.
                if (msg.msgType == (int)Msgs.pause && (bool)msg.extraInfo)
                    quit = !quit;
                else if (msg.msgType == (int)Msgs.quitToMain && (bool)msg.extraInfo)
                {
                    // MAIN is sent with no payload.
                    MessagePasser.Send(new Message((int)Msgs.MAIN));
                }

            }
        }

        #endregion

        #region IDisposable Members


        public void Dispose()
        {

            MessagePasser.Unsubscribe(new int[] { (int)Msgs.pause, (int)Msgs.quitToMain}, this);
        }

        #endregion
    }
}
