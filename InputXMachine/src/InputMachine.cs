/*
 * Turns polled Xbox 360 pad and keyboard state into press and release messages on MessagePasser.
 * Each Update compares the current state with the state saved on the previous call, then sends the
 * bound message type with true when a button or key goes down and false when it comes up. Bindings
 * are added through the static AddPadButton and AddKey, which send an add message that the
 * instance's Receive turns into a dictionary entry. The message ids live in static fields set by
 * the constructors, so an instance must be constructed before AddPadButton or AddKey is called.
 */
using System.Collections.Generic;
using MessageMachine;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using BasicParts;

namespace InputXMachine
{
    public class Input360 : ISubscriber
    {
        /// <summary>
        /// Indexed by (int)PlayerIndex, 0 to 3; the constructor fills four slots so Update can
        /// assign by index.
        /// </summary>
        List<GamePadState> lastPadState, padState;

        /// <summary>
        /// Maps each watched button to the message type sent for it; every pad shares this one map.
        /// </summary>
        Dictionary<Buttons, int> buttonsSubscribed = new Dictionary<Buttons, int>();

        /// <summary>
        /// Static so the static AddPadButton can read it; constructing another Input360 overwrites
        /// these ids.
        /// </summary>
        static int msgAddKey;
        static int msgRemoveKey;
        static int msgClearKeys;
        static int msgLeftStickX;
        static int msgLeftStickY;

        public Input360(int msgAddKey, int msgRemoveKey, int msgClearKeys, int msgLeftStickX, int msgLeftStickY)
        {
            Input360.msgAddKey = msgAddKey;
            Input360.msgRemoveKey = msgRemoveKey;
            Input360.msgClearKeys = msgClearKeys;

            Input360.msgLeftStickX = msgLeftStickX;
            Input360.msgLeftStickY = msgLeftStickY;

            MessagePasser.Subscribe(new [] { msgAddKey, msgRemoveKey, msgClearKeys, msgLeftStickX, msgLeftStickY }, this);

            lastPadState = new List<GamePadState>(4);
            padState = new List<GamePadState>(4);
            // A List indexer can only replace existing elements, so four default states are added
            // up front.
            for (int i = 0; i < 4; i++)
            {
                lastPadState.Add(new GamePadState());
                padState.Add(new GamePadState());
            }
        }

        /// <summary>
        /// Called on once per player per frame
        /// </summary>
        /// <param name="playerIndex"></param>
        /// <returns>Returns true if the controller is connected</returns>
        public bool Update(PlayerIndex playerIndex)
        {
            padState[(int)playerIndex] = GamePad.GetState(playerIndex);

            if (padState[(int)playerIndex].IsConnected)
            {
                // As in the keyboard loop, the buttons are copied first, so a receiver that adds,
                // removes or clears pad bindings while handling a press message cannot break the
                // enumeration.
                foreach (Buttons button in new List<Buttons>(buttonsSubscribed.Keys))
                {
                    // A button is either down or up, so exactly one of these two branches runs for
                    // each button.
                    if (padState[(int)playerIndex].IsButtonDown(button))
                    {
                        if (lastPadState[(int)playerIndex].IsButtonUp(button))
                        {
                            MessagePasser.Send(new Message(buttonsSubscribed[button], true, this));
                        }
                    }
                    else if (padState[(int)playerIndex].IsButtonUp(button))
                    {
                        if (lastPadState[(int)playerIndex].IsButtonDown(button))
                        {
                            MessagePasser.Send(new Message(buttonsSubscribed[button], false, this));
                        }
                    }
                }

                // Any change on either axis sends both axes, e.g. moving from (0, 0) to (0.5, 0)
                // sends X = 0.5 and Y = 0.
                if (padState[(int)playerIndex].ThumbSticks.Left != lastPadState[(int)playerIndex].ThumbSticks.Left)
                {
                    MessagePasser.Send(new Message(msgLeftStickX, padState[(int)playerIndex].ThumbSticks.Left.X, this));
                    MessagePasser.Send(new Message(msgLeftStickY, padState[(int)playerIndex].ThumbSticks.Left.Y, this));
                }

                // Saved only while connected, so on reconnect the comparison is against the last
                // connected frame; a button held at disconnect and released by then yields a
                // release message.
                lastPadState[(int)playerIndex] = padState[(int)playerIndex];
                return true;
            }
            else
                return false; 
        }

        /// <summary>
        /// Simply used when you want all controllers updated at once for a single frame.
        /// For retail games, you should make sure each controller is up-to-date via the above function.
        /// </summary>
        public void Update()
        {
            // Walks all four player slots in one call, each compared only with its own saved
            // state.
            for (int i = 0; i <= 3; i++)
            {
                padState[i] = GamePad.GetState((PlayerIndex)i);

                GamePadType controllerType = GamePad.GetCapabilities((PlayerIndex)i).GamePadType;
                // Only these four controller types are handled; any other type skips the block and
                // keeps its old saved state.
                if (padState[i].IsConnected && (controllerType == GamePadType.GamePad || controllerType == GamePadType.ArcadeStick || controllerType == GamePadType.DancePad || controllerType == GamePadType.BigButtonPad))
                {
                    foreach (Buttons button in new List<Buttons>(buttonsSubscribed.Keys))
                    {
                        if (padState[i].IsButtonDown(button))
                        {
                            if (lastPadState[i].IsButtonUp(button))
                            {
                                MessagePasser.Send(new Message(buttonsSubscribed[button], true, this));
                            }
                        }
                        else if (padState[i].IsButtonUp(button))
                        {
                            if (lastPadState[i].IsButtonDown(button))
                            {
                                MessagePasser.Send(new Message(buttonsSubscribed[button], false, this));
                            }
                        }
                    }

                    if (padState[i].ThumbSticks.Left != lastPadState[i].ThumbSticks.Left)
                    {
                        MessagePasser.Send(new Message(msgLeftStickX, padState[i].ThumbSticks.Left.X, this));
                        MessagePasser.Send(new Message(msgLeftStickY, padState[i].ThumbSticks.Left.Y, this));
                    }

                    lastPadState[i] = padState[i];
                }
            }
        }

        /// <summary>
        /// Use this function to easily add a button that the player can use
        /// </summary>
        /// <param name="button">Xbox 360 controller button</param>
        /// <param name="keySubscription">The subscription that will be sent when the button is pushed</param>
        /// <param name="subscriber">The class where you subscribed the keySubscription</param>
        public static void AddPadButton(Buttons button, int keySubscription, ISubscriber subscriber) 
        {
            // Being static, this has no instance, so it sends the binding as a message carrying a
            // Tuple of button and message type, which the Input360 subscribed to msgAddKey adds in
            // Receive.
            MessagePasser.Send(new Message(msgAddKey, new Tuple<Buttons, int>(button, keySubscription), subscriber));
            // Subscribes the caller to the bound message type so it gets the true and false
            // messages Update sends.
            MessagePasser.Subscribe(keySubscription, subscriber);
        }

        /// <summary>
        /// The casts expect a Tuple&lt;Buttons, int&gt; payload for adds and a Buttons payload for
        /// removes.
        /// </summary>
        public void Receive(Message msg)
        {
            if (msg.msgType == Input360.msgAddKey)
            {
                Tuple<Buttons, int> data = (Tuple<Buttons, int>)msg.extraInfo;
                // A button already bound keeps its first message type; the second add is ignored.
                if (!buttonsSubscribed.ContainsKey(data.Item1))
                    buttonsSubscribed.Add(data.Item1, data.Item2);
            }

            else if (msg.msgType == Input360.msgRemoveKey)
            {
                // Removing a button that is not bound leaves the map unchanged.
                buttonsSubscribed.Remove((Buttons)msg.extraInfo);
            }

            else if (msg.msgType == Input360.msgClearKeys)
            {
                // Only the bindings are dropped; MessagePasser subscriptions made by AddPadButton
                // stay in place.
                buttonsSubscribed.Clear();
            }
        }
    }

    public class InputWin : ISubscriber
    {
        /// <summary>
        /// Starts as a default state with no keys down, so a key held at the first Update yields a
        /// press message.
        /// </summary>
        KeyboardState lastKeyboardState;
        MouseState lastMouseState;

        /// <summary>
        /// Maps each watched key to the message type sent for it.
        /// </summary>
        Dictionary<Keys, int> keys = new Dictionary<Keys, int>();

        /// <summary>
        /// Static so the static AddKey can read it; constructing another InputWin overwrites these
        /// ids.
        /// </summary>
        static int msgAddKey;
        static int msgRemoveKey;
        static int msgClearKeys;

        public InputWin(int msgAddKey, int msgRemoveKey, int msgClearKeys)
        {
            InputWin.msgAddKey = msgAddKey;
            InputWin.msgRemoveKey = msgRemoveKey;
            InputWin.msgClearKeys = msgClearKeys;

            MessagePasser.Subscribe(new[] { msgAddKey, msgRemoveKey, msgClearKeys }, this);
        }

        public void Update()
        {
            MouseState mstate = Mouse.GetState();
            lastMouseState = mstate;


            KeyboardState kstate = Microsoft.Xna.Framework.Input.Keyboard.GetState();
            // The local array shadows the field, so the map is reached through this.keys; copying
            // first lets a receiver change bindings during a send without breaking the loop.
            Keys[] keys = new Keys[this.keys.Count];
            this.keys.Keys.CopyTo(keys, 0);

            foreach (Keys key in keys)
            {
                // A press is down now and up last call; a release is up now and down last call; an
                // unchanged key sends nothing.
                if (kstate.IsKeyDown(key) && lastKeyboardState.IsKeyUp(key))
                    MessagePasser.Send(new Message(this.keys[key], true, this));
                else if (kstate.IsKeyUp(key) && lastKeyboardState.IsKeyDown(key))
                    MessagePasser.Send(new Message(this.keys[key], false, this));
            }

            // Saved after the loop so the next call compares against this frame.
            lastKeyboardState = kstate;
        }

        /// <summary>
        /// Use this function to easily add a key that the player can use
        /// </summary>
        /// <param name="key">Windows keyboard key</param>
        /// <param name="keySubscription">The subscription that will be sent when the key is pushed</param>
        /// <param name="subscriber">The class where you subscribed the keySubscription</param>
        public static void AddKey(Keys key, int keySubscription, ISubscriber subscriber)
        {
            // Sends the binding as a message carrying a Tuple of key and message type, handled by
            // InputWin.Receive, then subscribes the caller to that message type.
            MessagePasser.Send(new Message(msgAddKey, new Tuple<Keys, int>(key, keySubscription), subscriber));
            MessagePasser.Subscribe(keySubscription, subscriber);
        }

        public void Receive(Message msg)
        {
            if (msg.msgType == InputWin.msgAddKey)
            {
                Tuple<Keys, int> data = (Tuple<Keys, int>)msg.extraInfo;
                // A key already bound keeps its first message type; the second add is ignored.
                if (!keys.ContainsKey(data.Item1))
                    keys.Add(data.Item1, data.Item2);
            }

            else if (msg.msgType == InputWin.msgRemoveKey)
            {
                keys.Remove((Keys)msg.extraInfo);
            }

            else if (msg.msgType == InputWin.msgClearKeys)
            {
                // Only the bindings are dropped; subscriptions made by AddKey remain.
                keys.Clear();
            }
        }
    }
}
