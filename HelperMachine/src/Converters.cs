/*
 * Turns int and float arrays and a BasicParts rectangle into XNA Color, Rectangle and Vector2
 * values, and adds enum helpers built on reflection and case-insensitive parsing. The array
 * methods read fixed positions, so a shorter array throws IndexOutOfRangeException and extra
 * elements are ignored.
 */
using System;
using System.Collections.Generic;

namespace HelperMachine
{
    public static class Converters
    {
        public static Microsoft.Xna.Framework.Color ColorFromInt4(int[] i)
        {
            return new Microsoft.Xna.Framework.Color(i[0], i[1], i[2], i[3]);
        }

        public static Microsoft.Xna.Framework.Color ColorFromInt3(int[] i)
        {
            return new Microsoft.Xna.Framework.Color(i[0], i[1], i[2]);
        }

        public static Microsoft.Xna.Framework.Rectangle RectFromBRect(BasicParts.Rectangle r)
        {
            return new Microsoft.Xna.Framework.Rectangle(r.X, r.Y, r.Width, r.Height);
        }

        public static Microsoft.Xna.Framework.Vector2 Vector2FromInt2(int[] i)
        {
            return new Microsoft.Xna.Framework.Vector2(i[0], i[1]);
        }

        public static Microsoft.Xna.Framework.Vector2 Vector2FromFloat2(float[] f)
        {
            return new Microsoft.Xna.Framework.Vector2(f[0], f[1]);
        }

        public static List<string> GetEnumNames(this Enum enumType)
        {
            List<string> names = new List<string>();
            // Enum members are public static fields, so this collects their names; only the type
            // of enumType matters, not the value it holds.
            foreach (var name in enumType.GetType().GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public))
            {
                names.Add(name.Name);
            }
            return names;
        }
        public static bool EnumTryParse<T>(string value, out T parsedEnum)
        {
            // Any Parse failure, such as null, no matching name, or T not being an enum, returns
            // false with default(T).
            try
            {
                parsedEnum = (T)Enum.Parse(typeof(T), value, true);
            }
            catch
            {
                parsedEnum = default(T);
                return false;
            }
            return true;
        }
    }
}
