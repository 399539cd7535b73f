/*
 * A configurable message receiver updated with elapsed time and its sprite.
 */
using MessageMachine;
using Grodspelet.Creatures;
using Grodspelet.World;

namespace Grodspelet.Behaviours
{
    public interface IBehaviour : IAttribute, ISubscriber
    {
        void Update(int elapsedTime, MovableSprite s);
    }
}
