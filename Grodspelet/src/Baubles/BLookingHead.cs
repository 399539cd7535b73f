/*
 * Renders an animated sprite as an attachment at a fixed offset from the owning MovableSprite,
 * rotated by its own angle and mirrored like the owner. It can be built from a sprite and texture,
 * or from a DictEntry whose sprite is deep-cloned. It can also be built empty, then configured by
 * Setup, which reads the offset and ObjectArt key from settings, and SetupSprites, which fetches
 * that key's sprite. Update, Draw, SetAnimation and SetNextAnimType all forward to the sprite, so
 * a sprite must be in place before any of them runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using MessageMachine;
using Grodspelet.Creatures;
using HelperMachine;
using EasyConfig;
using Grodspelet.World;

namespace Grodspelet.Baubles
{
    class BLookingHead : IBauble
    {
        protected ObjectArt spriteArt;
        public Sprite sprite;
        protected Texture2D texture;
        public Vector2 dislocation;
        public float angle;

        public float SpriteSize
        {
            get
            {
                return sprite.Size;
            }
        }

        /// <summary>
        /// Deep-clones the entry's sprite so this head gets its own Animation objects and frame
        /// timing.
        /// </summary>
        public BLookingHead(DictEntry dictEntry, Vector2 dislocation) : this(dictEntry.sprite.CloneDeep() as Sprite, dictEntry.texture, dislocation)
        {
        }

        public BLookingHead(Sprite sprite, Texture2D texture, Vector2 dislocation) {
            this.sprite = sprite;
            this.texture = texture;
            this.dislocation = dislocation;
            this.Init();
        }

        public BLookingHead() { }

        public virtual void Setup(EasyConfig.SettingsGroup sg)
        {
            // The two-int array becomes the offset that Draw adds to the owner's position.
            dislocation = Converters.Vector2FromInt2(sg.Settings["BLookingHead_i2Dislocation"].GetValueAsIntArray());
            // Parses the art name case-insensitively; Enum.Parse throws on a name that is not an
            // ObjectArt member.
            spriteArt = (ObjectArt)Enum.Parse(typeof(ObjectArt), sg.Settings["BLookingHead_sSprite"].GetValueAsString(), true);
        }

        public virtual void Init()
        {

        }

        public void SetupSprites(Dictionary<ObjectArt, DictEntry> spriteDict)
        {
            // The dictionary indexer throws KeyNotFoundException when spriteArt has no entry.
            sprite = spriteDict[spriteArt].sprite.CloneDeep() as Sprite;
            texture = spriteDict[spriteArt].texture;
        }

        public virtual void Update(int elapsedTime, MovableSprite s)
        {
            sprite.Update(elapsedTime);
        }

        public virtual void Draw(SpriteBatch spriteBatch, MovableSprite s)
        {
            // Takes position and mirroring from the owner, but angle, tint, origin, scale and
            // depth from this head's sprite.
            spriteBatch.Draw(sprite.GetAnimationTexture(), s.Position + dislocation, sprite.GetAnimationFrame(), sprite.Tint, angle, sprite.Origin, sprite.Scale, s.Mirror, sprite.Depth);
        }

        public void SetAnimation(AnimationType type, AnimationDir dir)
        {
            sprite.SetAnimation(type, dir);
        }

        public virtual void SetNextAnimType(AnimationType type)
        {
            sprite.SetNextAnimType(type);
        }

        public virtual void Receive(Message msg)
        {

        }

        public virtual IAttribute CloneDeep()
        {
            // The copy shares the texture but gets a cloned sprite; its angle starts at zero.
            return new BLookingHead((Sprite)sprite.CloneDeep(), texture, dislocation);
        }
    }
}
