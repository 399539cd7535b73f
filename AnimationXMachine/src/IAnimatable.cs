/*
 * Contract for objects that hold animations keyed by an integer type, letting callers add, remove
 * and select one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace AnimationXMachine
{
    public interface IAnimatable
    {
        bool SetAnimation(int type);
        void RemoveAnimation(int type);
        void AddAnimation(int type, int frameDelay, int numberOfFrames, int height, int width, int lines, Point startPoint, string texturePath, Texture2D texture);
    }
}
