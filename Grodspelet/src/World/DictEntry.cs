/*
 * Pairs a sprite with its texture as one dictionary entry and passes animation calls straight on
 * to the sprite.
 */
using Grodspelet.Creatures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Grodspelet.World
{
	public class DictEntry
	{
		public Sprite sprite;
		public Texture2D texture;

		public DictEntry(Sprite sprite, Texture2D texture)
		{
			this.sprite = sprite;
			this.texture = texture;
		}

		public void AddAnimation(AnimationType type, AnimationDir dir, int frameDelay, int numberOfFrames, int height, int width, int lines, Point startPoint, string texturePath, bool isLooping)
		{
			sprite.AddAnimation(type, dir, frameDelay, numberOfFrames, height, width, lines, startPoint, texturePath, isLooping);
		}

		public void SetAnimation(AnimationType type, AnimationDir dir)
		{
			sprite.SetAnimation(type, dir);
		}

		/// <summary>
		/// The integer overload returns the sprite's own result for whether the animation was set.
		/// </summary>
		public bool SetAnimation(int type)
		{
			return sprite.SetAnimation(type);
		}
	}
}
