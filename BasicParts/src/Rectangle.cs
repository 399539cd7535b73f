/*
 * Four public, mutable ints: X, Y, Width and Height.
 */
namespace BasicParts
{
    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;
    }
}
