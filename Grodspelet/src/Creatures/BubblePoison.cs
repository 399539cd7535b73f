using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using ParallaxMachine;
using AnimationXMachine;
using EasyConfig;
using HelperMachine;
using MessageMachine;

using Grodspelet.World;

namespace Grodspelet.Creatures
{
    /// <summary>
    /// A class of poisonous bubbles, that damage overtime
    /// </summary>
    public class BubblePoison : Bubble
    {
        /// <summary>
        /// The duration of the posion
        /// </summary>
        public int Duration { get; private set; }
        /// <summary>
        /// The damage per tick of the poison
        /// </summary>
        public int Potency { get; private set; }
        /// <summary>
        /// How much to slow down the movement of a target when poisoned
        /// </summary>
        public float MovementSlowdown { get; private set; }

        /// <summary>
        /// Upper bound of the random horizontal drift; Init picks a value in the range -maxXVel to
        /// maxXVel.
        /// </summary>
        private float maxXVel;

        /// <summary>
        /// Initializes a bubblePoison with all required variables
        /// </summary>
        /// <param name="art"></param>
        /// <param name="position"></param>
        /// <param name="size"></param>
        /// <param name="tint"></param>
        /// <param name="scale"></param>
        /// <param name="depth"></param>
        /// <param name="luminous"></param>
        /// <param name="glowSize"></param>
        /// <param name="damageAmount"></param>
        /// <param name="acc"></param>
        /// <param name="duration"></param>
        /// <param name="potency"></param>
        /// <param name="movementSlowdown"></param>
        /// <param name="maxXVel"></param>
        /// <param name="alive"></param>
        /// <param name="velocity"></param>
        /// <param name="animations"></param>
        public BubblePoison(ObjectArt art, Vector2 position, float size, Color tint, float scale, float depth, bool luminous, float glowSize, int damageAmount, float acc, int duration, int potency, float movementSlowdown, float maxXVel ,bool alive, Vector2 velocity, Dictionary<AnimationType, Dictionary<AnimationDir, Animation>> animations)
            : base(art, position, size, tint, scale, depth, luminous, glowSize, damageAmount, acc, alive, velocity, animations)
        {
            // These fields must be assigned before Init, because Init reads maxXVel; the base
            // constructor's own Init call sees maxXVel still at zero.
            Duration = duration;
            Potency = potency;
            MovementSlowdown = movementSlowdown;
            this.maxXVel = maxXVel;

            // This second Init overrides the zero drift from the first call made inside the base
            // constructor. For example, with maxXVel 3 the X speed ends up between -3 and 3.
            Init();
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public BubblePoison() : base() { }

        public override void Setup(SettingsGroup sg)
        {
            base.Setup(sg);

            Duration = sg.Settings["iDuration"].GetValueAsInt();
            Potency = sg.Settings["iPotency"].GetValueAsInt();
            MovementSlowdown = sg.Settings["fMovementSlowdown"].GetValueAsFloat();
            maxXVel = sg.Settings["fMaxXVel"].GetValueAsFloat();
            // fAcc is already read by the base setup, so this line reads the same key a second
            // time.
            Acc = sg.Settings["fAcc"].GetValueAsFloat();
        }

        public override void Init()
        {
            base.Init();

            // The X speed is replaced here, so this drift overrides the boss-mode speed that the
            // base Init may have just set.
            Velocity = new Vector2((float)(HelperMachine.Random.Rand.NextDouble()*2-1)*maxXVel, Velocity.Y);
        }

        public override IAttribute CloneDeep()
        {
            // HealAmount is passed in the damageAmount slot, because the constructor routes that
            // argument to HealAmount in the base class.
            return new BubblePoison(Art, Position, Size, Tint, Scale, Depth, Luminous, GlowSize, HealAmount, Acc, Duration, Potency, MovementSlowdown, maxXVel, Alive, Velocity, CloneAnimations());
        }

        public override void Collide(Sprite s)
        {
            switch (s.Art)
            {
                case ObjectArt.bubbleMedium:
                    Die();
                    break;

                case ObjectArt.bubbleBig:
                    // A big healing bubble pops only the two listed poison art types, so any other
                    // art that uses this class survives contact with it.
                    if(Art == ObjectArt.bubblePoison || Art == ObjectArt.bubblePoisonBig)
                        Die();
                    break;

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

                case ObjectArt.frog:
                    Die();
                    break;

                default: break;
            }
        }
    }
}
