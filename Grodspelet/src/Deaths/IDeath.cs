/*
 * A part that starts dying from a given position and velocity, then updates the sprite.
 */
using Microsoft.Xna.Framework;
using MessageMachine;
using Grodspelet.Creatures;
using Grodspelet.World;

namespace Grodspelet.Deaths
{
    interface IDeath : IAttribute, ISubscriber
    {
        void StartDying(Vector2 startPosition, Vector2 startVelocity);
        void Update(int elapsedTime, MovableSprite s);
    }
}
