using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using ParallaxMachine;
using AnimationXMachine;
using HelperMachine;
using EasyConfig;
using MessageMachine;

using Grodspelet.World;
using Grodspelet.Hunts;

namespace Grodspelet.Creatures
{
    /// <summary>
    /// A class of "healing" bubbles
    /// </summary>
    public class Bubble : Sprite
    {
        /// <summary>
        /// The amount to heal when using/colliding
        /// </summary>
        public int HealAmount { get; protected set; }
        /// <summary>
        /// The acceleration (buoyancy) of the Bubble
        /// </summary>
        public float Acc { get; protected set; }

        /// <summary>
        /// Initializes a bubble with all required variables
        /// </summary>
        /// <param name="art"></param>
        /// <param name="position"></param>
        /// <param name="size"></param>
        /// <param name="tint"></param>
        /// <param name="scale"></param>
        /// <param name="depth"></param>
        /// <param name="luminous"></param>
        /// <param name="glowSize"></param>
        /// <param name="healAmount"></param>
        /// <param name="acc"></param>
        /// <param name="alive"></param>
        /// <param name="velocity"></param>
        /// <param name="animations"></param>
        public Bubble(ObjectArt art, Vector2 position, float size, Color tint, float scale, float depth, bool luminous, float glowSize, int healAmount, float acc, bool alive, Vector2 velocity, Dictionary<AnimationType, Dictionary<AnimationDir, Animation>> animations)
            : base(art, position, size, tint, scale, depth, luminous, glowSize, alive, velocity, animations, null)
        {

            // Both values must be set before Init runs, because the base constructor gets only the
            // shared sprite fields and Init may read state from this class.
            HealAmount = healAmount;
            Acc = acc;

            // Init runs last so that any velocity it randomizes is not overwritten by the
            // constructor arguments.
            Init();
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public Bubble() : base() { }

        /// <summary>
        /// Settings are read after the base setup, so the keys "iHealthEffect" and "fAcc" must be
        /// present in the group or the lookup fails.
        /// </summary>
        public override void Setup(SettingsGroup sg)
        {
            base.Setup(sg);

            HealAmount = sg.Settings["iHealthEffect"].GetValueAsInt();
            Acc = sg.Settings["fAcc"].GetValueAsFloat();
        }

        /// <summary>
        /// In boss mode the bubble gets a random horizontal speed in the range -4 to 4 and keeps
        /// its vertical speed; outside boss mode the velocity is left as given.
        /// </summary>
        public override void Init()
        {
            base.Init();

            if (World.GameState.bossMode)
                Velocity = new Vector2((float)(HelperMachine.Random.Rand.NextDouble() * 2 - 1) * 4, Velocity.Y);
                
        }

        /// <summary>
        /// Update the spawned bubble
        /// </summary>
        /// <param name="elapsedTime"></param>
        public override void Update(int elapsedTime)
        {
            //Perform gravity/acceleration
            Velocity.Y -= elapsedTime * Acc;

            //Move offscreen: vanish
            if (Position.Y < -200)
            {
                // Above y = -200 the bubble is removed with no sound, and this check wins over the
                // camera check below.
                MessagePasser.Send(new Message((int)MsgTypes.DeleteObject, this, this));
            }
            else if (Position.Y < -GameState.CamPosition.Y / 2 + 460) //Go above camera: just vanish
            {
                //Remove bubble
                MessagePasser.Send(new Message((int)MsgTypes.DeleteObject, this, this));
                //Play vanish sound
                MessagePasser.Send(new Message((int)MsgTypes.BubbleBreakSound, Position, this));
            }                

            // The base update runs after deletion is requested, so the bubble still moves this
            // frame.
            base.Update(elapsedTime);
        }

        /// <summary>
        /// The clone copies the current position and velocity, not the spawn values, so cloning a
        /// moving bubble starts the copy mid-flight.
        /// </summary>
        public override IAttribute CloneDeep()
        {
            return new Bubble(Art, Position, Size, Tint, Scale, Depth, Luminous, GlowSize, HealAmount, Acc, Alive, Velocity, CloneAnimations());
        }

        /// <summary>
        /// Every listed art type pops the bubble in the same way; any art type not listed,
        /// including other bubbles, passes through untouched.
        /// </summary>
        public override void Collide(Sprite s)
        {
            switch (s.Art)
            {
                case ObjectArt.jelly:
                    Die();
                    break;

                case ObjectArt.moose:
                    Die();
                    break;

                case ObjectArt.fastMoose:
                    Die();
                    break;

                case ObjectArt.player:
                    Die();
                    break;

                case ObjectArt.pJelly:
                    Die();
                    break;

                case ObjectArt.pMoose:
                    Die();
                    break;

                case ObjectArt.fastPMoose:
                    Die();
                    break;

                case ObjectArt.bubblePoison:
                    Die();
                    break;

                case ObjectArt.bubblePoisonBig:
                    Die();
                    break;

                case ObjectArt.frog:
                    Die();
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Returns true if the sprite is not a medium or big bubble (used for collision detection)
        /// </summary>
        /// <param name="s">The Sprite to check collision with</param>
        /// <returns></returns>
        public override bool CollisionCare(Sprite s)
        {
            // Medium and big bubbles are ignored for collision, so healing bubbles of those sizes
            // never pop each other.
            return s.Art != ObjectArt.bubbleMedium && s.Art != ObjectArt.bubbleBig;
        }
    }
}
