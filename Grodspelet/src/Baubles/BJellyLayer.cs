/*
 * Draws a second sprite layer over a creature. Each update it copies the creature's animation
 * type, and it draws with the creature's position, frame rectangle, angle, scale and mirroring but
 * with the layer's own tint, origin and depth.
 */
using System;
using Grodspelet.World;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Grodspelet.Creatures;
using HelperMachine;
using MessageMachine;

namespace Grodspelet.Baubles
{
    class BJellyLayer : BLookingHead
    {
        public BJellyLayer(DictEntry dictEntry, Vector2 dislocation) : this(dictEntry.sprite.CloneDeep() as Sprite, dictEntry.texture, dislocation)
        {
        }

        public BJellyLayer(Sprite sprite, Texture2D texture, Vector2 dislocation)
            : base(sprite, texture, dislocation)
        {
            Init();
        }

        public BJellyLayer() { }

        public override void Setup(EasyConfig.SettingsGroup sg)
        {
            base.Setup(sg);
            // The parse ignores case, and Enum.Parse throws ArgumentException when the setting
            // names no ObjectArt member.
            spriteArt = (ObjectArt)Enum.Parse(typeof(ObjectArt),
                sg.Settings["BJellyLayer_sSprite"].GetValueAsString(), true);
        }

        public override void Init()
        {
            base.Init();
        }

        public override void Update(int elapsedTime, MovableSprite s)
        {
            // Passing AnimationDir.None makes the layer follow only the creature's animation type,
            // not its direction.
            SetAnimation(s.CurrentAnimationType, AnimationDir.None);
        }

        public override void Draw(SpriteBatch spriteBatch, MovableSprite s)
        {
            spriteBatch.Draw(sprite.GetAnimationTexture(), s.Position, s.GetAnimationFrame(), 
                sprite.Tint, s.Angle, sprite.Origin, s.Scale, s.Mirror, sprite.Depth);
        }

        public override void Receive(Message msg)
        {
        }

        public override IAttribute CloneDeep()
        {
            // Clones the sprite but shares the texture reference; the constructor chain runs Init
            // on the copy.
            return new BJellyLayer((Sprite)sprite.CloneDeep(), texture, dislocation);
        }
    }
}
