/*
 * A part a creature carries with its own sprites. It takes art from the sprite dictionary, updates
 * and draws against its owning MovableSprite, and is told which animation to play.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using MessageMachine;
using Grodspelet.Creatures;
using Grodspelet.World;

namespace Grodspelet.Baubles
{
    public interface IBauble : IAttribute, ISubscriber
    {
        void SetupSprites(Dictionary<ObjectArt, DictEntry> spriteDict);
        void Update(int elapsedTime, MovableSprite s);
        void Draw(SpriteBatch spriteBatch, MovableSprite s);
        void SetAnimation(AnimationType type, AnimationDir dir);
        void SetNextAnimType(AnimationType type);
    }
}
