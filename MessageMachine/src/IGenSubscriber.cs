/*
 * Listener called by MessagePasser.Send<T> with a type argument and message type.
 */
namespace MessageMachine
{
    public interface IGenSubscriber
    {
        void Receive<T>(int type);
    }
}
