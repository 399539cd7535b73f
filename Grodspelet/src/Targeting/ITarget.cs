/*
 * A configurable message receiver that turns a position into the one wanted.
 */
using Microsoft.Xna.Framework;
using MessageMachine;
using Grodspelet.World;

namespace Grodspelet.Targeting
{
    interface ITarget : IAttribute, ISubscriber
    {
        Vector2 UpdateDesiredPosition(Vector2 pos);
    }
}
