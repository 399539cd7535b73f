/*
 * Runs a boss frog head that breathes out a bubble from time to time and can be pushed briefly by
 * a jelly effect. Update counts a random wait down and switches to the Breathe animation. After a
 * fixed delay it sends a spawnFrogBubble message placed just below the head. A turnToJelly message
 * sets a velocity and a duration, and Update adds them up into a temporary draw offset. Init must
 * run before Update, since it creates the reused spawn message and sets the delay and the spawn
 * range. isVisible gates both the bubble cycle and drawing, but not the jelly offset.
 */
using System;
using Grodspelet.World;
using Grodspelet.Behaviours;
using Grodspelet.Creatures;
using HelperMachine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MessageMachine;

namespace Grodspelet.Baubles
{
    class BBossFrog : BLookingHead
    {
        /// <summary>
        /// Bounds in milliseconds for the random wait between breaths; Init sets them to 5000 and
        /// 10000.
        /// </summary>
        public int bubbleSpawnRateMin;
        public int bubbleSpawnRateMax;

        int bubbleSpawnTimer;
        /// <summary>
        /// Counts down from spawnDelayTime after a breath starts, and the bubble is sent on the
        /// frame it crosses zero.
        /// </summary>
        int spawnDelayTimer;
        public int spawnDelayTime;

        /// <summary>
        /// distanceMoved is the jelly offset, added only when drawing; moveVel is in pixels per
        /// millisecond.
        /// </summary>
        Vector2 distanceMoved, moveVel;
        int moveTimer;

        Message spawnBubbleMsg;

        public Vector2 maxDislocation;

        public Vector2 bubbleDislocation;

        public bool isVisible;
        
        #region Constructors

        public BBossFrog()
        {
            
        }
        
        public BBossFrog(DictEntry dictEntry, Vector2 dislocation) : base(dictEntry, dislocation)
        {
            
        }
        
        #endregion

        #region IBauble Members

        public override void Init()
        {
            // Gives Breathe an entry that reuses the Idle sequence, so SetNextAnimType(Breathe) in
            // Update has something to play.
            if (!sprite.AnimationSequences.ContainsKey(AnimationType.Breathe))
                sprite.AnimationSequences.Add(AnimationType.Breathe, AnimationType.Idle);

            // The first wait is drawn from the range the fields hold when Init runs; every draw in
            // Update uses the range set just below.
            bubbleSpawnTimer = HelperMachine.Random.Rand.Next(bubbleSpawnRateMin, bubbleSpawnRateMax);
            bubbleSpawnRateMin = 5000;
            bubbleSpawnRateMax = 10000;

            spawnDelayTime = 900;

            distanceMoved = moveVel = Vector2.Zero;

            isVisible = true;

            // One message object is kept, and Update rewrites its extraInfo with the spawn point
            // before every send.
            spawnBubbleMsg = new Message((int)Msgs.spawnFrogBubble, Vector2.Zero, this);
            bubbleDislocation = new Vector2(0, 10);
        }

        public override void Setup(EasyConfig.SettingsGroup sg)
        {
            base.Setup(sg);
        }
        
        public override void Update(int elapsedTime, MovableSprite s)
        {
            if (isVisible)
            {
                base.Update(elapsedTime, s);

                // A breath only starts while the frog isn't being shifted. If the wait runs out
                // during a shift, the timer stays at or below zero and the breath starts on the
                // first visible frame after moveVel is back to zero.
                if ((bubbleSpawnTimer -= elapsedTime) <= 0 && moveVel == Vector2.Zero)
                {
                    bubbleSpawnTimer = HelperMachine.Random.Rand.Next(bubbleSpawnRateMin, bubbleSpawnRateMax);

                    spawnDelayTimer = spawnDelayTime;

                    SetNextAnimType(AnimationType.Breathe);
                }

                if (spawnDelayTimer > 0)
                {
                    // With the 900 ms delay and 16 ms frames, the send happens on the 57th frame,
                    // when the timer goes from 4 to -12.
                    if ((spawnDelayTimer -= elapsedTime) <= 0)
                    {
                        // bubbleDislocation puts the bubble 10 px below the head; the jelly offset
                        // is not included.
                        spawnBubbleMsg.extraInfo = s.Position + dislocation + bubbleDislocation;
                        MessagePasser.Send(spawnBubbleMsg);
                    }
                }

            }
            
            // The jelly shift runs even while the frog is hidden, and the offset snaps back to
            // zero and the move stops when the time runs out.
            if (moveTimer != 0)
            {
                // Example: moveVel (0.1, 0) for 500 ms moves the drawn head about 50 px to the
                // right before it snaps back.
                distanceMoved += moveVel * elapsedTime;
                moveTimer -= elapsedTime;
                if (moveTimer <= 0)
                {
                    moveTimer = 0;
                    distanceMoved = moveVel = Vector2.Zero;
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, MovableSprite s)
        {
            if (isVisible)
            {
                // Drawn with no rotation at the body position plus the fixed dislocation and the
                // current jelly offset, and mirrored like the body.
                spriteBatch.Draw(sprite.GetAnimationTexture(),
                                s.Position + dislocation + distanceMoved,
                                sprite.GetAnimationFrame(),
                                sprite.Tint,
                                0,
                                sprite.Origin,
                                sprite.Scale,
                                s.Mirror,
                                sprite.Depth);
            }
        }

        #endregion

        #region ISubscriber Members

        public override void Receive(Message msg)
        {
            switch ((Msgs)msg.msgType)
            {
                case Msgs.turnToJelly:
                    // extraInfo must be a tuple of velocity per millisecond and duration in
                    // milliseconds, and any other payload throws on the cast. A new push replaces
                    // one in progress without clearing distanceMoved.
                    BasicParts.Tuple<Vector2, int> temp = (BasicParts.Tuple<Vector2, int>)msg.extraInfo;
                    moveVel = temp.Item1;
                    moveTimer = temp.Item2;
                    break;

            }
        }

        #endregion

        #region IAttribute Members

        /// <summary>
        /// Only the sprite, texture, dislocation and maxDislocation carry over; timers and spawn
        /// settings are not copied.
        /// </summary>
        public override IAttribute CloneDeep()
        {
            // The DictEntry constructor clones the sprite, so the copy animates on its own.
            return new BBossFrog(new DictEntry(sprite, texture), dislocation) { maxDislocation = maxDislocation };
        }

        #endregion
    }
}
