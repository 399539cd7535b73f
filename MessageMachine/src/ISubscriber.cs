namespace MessageMachine
{
    /// <summary>
    /// Allows the object to Subscribe() and Unsubscribe() to messages, gets triggered on Send()
    /// </summary>
    public interface ISubscriber
    {
        /// <summary>
        /// Called once per Send for each matching subscription, including the premium one.
        /// </summary>
        void Receive(Message msg);
    }
}
