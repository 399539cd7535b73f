/*
 * Drives gamepad vibration for one player index in response to MessagePasser messages. A rumble
 * message sets both motors to the float strength in extraInfo. A rumbleTimer message arms a
 * countdown in milliseconds, and the stopRumble system message silences the pad at once. Update is
 * called each frame and counts the timer down while rumble is enabled and the pad is connected,
 * then turns the motors off once the timer is no longer positive. Strength and duration arrive as
 * separate messages, so a sender that wants a timed rumble posts both.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MessageMachine;

namespace Grodspelet.Controllers
{
    public class Rumble : ISubscriber
    {
        /// <summary>
        /// Remaining rumble time in milliseconds; it only decreases while enableRumble is set and
        /// the pad is connected.
        /// </summary>
        int rumbleTimer;
        public bool enableRumble;
        PlayerIndex playerIndex;

        public Rumble(PlayerIndex playerIndex)
        {
            enableRumble = false;
            rumbleTimer = 0;
            this.playerIndex = playerIndex;
            // Subscribes to all three message types in the constructor, so each instance listens
            // from the moment it is created.
            MessagePasser.Subscribe((int)Msgs.rumble, this);
            MessagePasser.Subscribe((int)Msgs.rumbleTimer, this);
            MessagePasser.Subscribe((int)MessageMachine.SystemMessages.stopRumble, this);
        }

        public void Update(int elapsedTime)
        {
            // While the pad is disconnected the timer does not advance, so a pending countdown
            // resumes when the pad reports connected again.
            if (enableRumble)
            {
                //If the controller is connected
                if (GamePad.GetState(playerIndex).IsConnected)
                {
                    //If the timer for the Rumble is above 0
                    if (rumbleTimer > 0)
                    {
                        // The timer may go below zero here, for example 10 minus 16 gives -6; the
                        // next Update then takes the else branch and stops the rumble.
                        rumbleTimer -= elapsedTime;
                    }
                    //Else reset the Rumble to 0
                    else
                    {
                        StopRumble();
                    }
                }
            }

        }

        private void StopRumble()
        {
            enableRumble = false;
            rumbleTimer = 0;
            GamePad.SetVibration(playerIndex, 0.0f, 0.0f);
        }

        public void Receive(Message msg)
        {
            //If the message is for new Rumble
            if (msg.msgType == (int)Msgs.rumble)
            {
                //Set Rumble
                GamePad.SetVibration(playerIndex, (float)msg.extraInfo, (float)msg.extraInfo);
                                // If the timer is still 0 at the next connected Update, StopRumble
                                // runs at once, so a strength message with no rumbleTimer message
                                // lasts about one frame.
                                enableRumble = true;
            }
            //If the message is to set the timer for rumble
            else if (msg.msgType == (int)Msgs.rumbleTimer)
            {
                enableRumble = true;
                // A payload that is not an int, such as a float, sets the timer to 0, which stops
                // the rumble on the next Update.
                rumbleTimer = msg.extraInfo is int ? (int)msg.extraInfo : 0;
            }
            else if (msg.msgType == (int)MessageMachine.SystemMessages.stopRumble)
            {
                StopRumble();
            }


        }



    }
}
