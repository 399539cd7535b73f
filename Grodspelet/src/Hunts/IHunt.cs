/*
 * A configurable message receiver updated with elapsed time and its Enemy.
 */
using MessageMachine;
using Grodspelet.Creatures;
using Grodspelet.World;

namespace Grodspelet.Hunts
{
    interface IHunt : IAttribute, ISubscriber
    {
        void Update(int elapsedTime, Enemy s);
    }
}
