using System.Collections.Generic;

namespace MessageMachine
{
    /// <summary>
    /// Holds all subscriptions in static dictionaries keyed by message type, so every caller in the
    /// process shares one registry.
    /// </summary>
    public class MessagePasser
    {
        /// <summary>
        /// Calls Receive&lt;T&gt; on every generic listener registered under the type; an unknown
        /// type sends nothing.
        /// </summary>
        public static void Send<T>(int type) { if (genSubscribers.ContainsKey(type)) { genSubscribers[type].ForEach(s => { s.Receive<T>(type); }); } }

        /// <summary>
        /// Sends a message to all subscribers by passing it around
        /// </summary>
        public static void Send(Message msg)
        {
            // Nothing happens for normal subscribers unless at least one has subscribed to this
            // type, even when explicit receivers are listed.
            if (subscribers.ContainsKey(msg.msgType))
            {
                // A null receivers list means broadcast to all subscribers, walked by index so a
                // receiver that subscribes during the walk is reached too; otherwise only the
                // listed receivers get it, subscribed to this type or not.
                if (msg.receivers == null) { var list = subscribers[msg.msgType]; for (int i = 0; i < list.Count; i++) { list[i].Receive(msg); } }
                else { foreach (var s in msg.receivers) { s.Receive(msg); } }
            }

            // Premium subscribers always get the message after the normal delivery, whatever
            // receivers holds.
            if (subscribersPremium.ContainsKey(msg.msgType)) { subscribersPremium[msg.msgType].ForEach(s => s.Receive(msg)); }
        }

        /// <summary>
        /// Subscribes an object to a message type
        /// </summary>
        /// <param name="msgType">Message type</param>
        /// <param name="self">The subscribing object</param>
        public static bool Subscribe(int msgType, ISubscriber self)
        {
            // Creates the list on first use so the duplicate check below can index it.
            if (!subscribers.ContainsKey(msgType)) { subscribers.Add(msgType, new List<ISubscriber>()); }
            // A subscriber is stored once per type; returns false on a duplicate.
            if (subscribers[msgType].Contains(self)) { return false; }
            subscribers[msgType].Add(self);
            return true;
        }

        /// <summary>
        /// Subscribes a generic listener to a message type, for Send&lt;T&gt;
        /// </summary>
        /// <param name="msgType">Message type</param>
        /// <param name="self">The subscribing listener</param>
        public static bool Subscribe(int msgType, IGenSubscriber self)
        {
            if (!genSubscribers.ContainsKey(msgType)) { genSubscribers.Add(msgType, new List<IGenSubscriber>()); }
            if (genSubscribers[msgType].Contains(self)) { return false; }
            genSubscribers[msgType].Add(self);
            return true;
        }

        /// <summary>
        /// Subscribes an object to a list of different message types
        /// </summary>
        /// <param name="msgTypes">Message types</param>
        /// <param name="self">The subscribing object</param>
        public static void Subscribe(int[] msgTypes, ISubscriber self)
        {
            // Duplicates in the array are ignored by the single-type overload.
            for (int i = 0; i < msgTypes.Length; i++) { Subscribe(msgTypes[i], self); }
        }

        /// <summary>
        /// Subscribes to messages that are always parsed regardless of the number of receivers
        /// </summary>
        /// <param name="msgType">Message type</param>
        /// <param name="self">The subscribing object</param>
        public static void SubscribePremium(int msgType, ISubscriber self)
        {
            // Premium lists are kept apart from normal ones, so one object can be in both and
            // receive a message twice.
            if (!subscribersPremium.ContainsKey(msgType)) { subscribersPremium.Add(msgType, new List<ISubscriber>()); }
            if (subscribersPremium[msgType].Contains(self)) { return; }
            subscribersPremium[msgType].Add(self);
        }

        /// <summary>
        /// Unsubscribes self object from a msg type
        /// </summary>
        /// <param name="msgType">Message type</param>
        /// <param name="self">The subscribing object</param>
        public static bool Unsubscribe(int msgType, ISubscriber self)
        {
            // Returns true whenever the type is known, even if self was not in the list.
            if (subscribers.ContainsKey(msgType)) { subscribers[msgType].Remove(self); }
            else { return false; }
            return true;
        }

        /// <summary>
        /// Unsubscribes self object from a list of message types
        /// </summary>
        /// <param name="msgTypes"> Message types</param>
        /// <param name="self"> The object  </param>
        public static void Unsubscribe(int[] msgTypes, ISubscriber self)
        {
            for (int i = 0; i < msgTypes.Length; i++) { Unsubscribe(msgTypes[i], self); }
        }

        private static Dictionary<int, List<IGenSubscriber>> genSubscribers = new Dictionary<int, List<IGenSubscriber>>();
        private static Dictionary<int, List<ISubscriber>> subscribers = new Dictionary<int, List<ISubscriber>>();
        private static Dictionary<int, List<ISubscriber>> subscribersPremium = new Dictionary<int, List<ISubscriber>>();
    }
}
