/*
 * Scales, fades and speeds up a creature as its health falls. Update maps the health ratio onto a
 * target scale between baseScale and maxScale and sets the tint from where the scale sits in that
 * range. It also adds acceleration that grows as health shrinks. After a health-bubble collision
 * the scale climbs toward the target at growSpeed instead of jumping.
 */
using System;
using Grodspelet.Creatures;
using Microsoft.Xna.Framework;
using MessageMachine;
using Grodspelet.World;

namespace Grodspelet.Behaviours
{
    public class Grow : IBehaviour, ISubscriber
    {
        private float maxScale;
        private float speedIncrease;
        private float baseScale;
        private bool growing;
        private float desiredScale;
        private float growSpeed;

		public Grow(float maxScale, float speedIncrease, float growSpeed, float baseScale)
		{
            this.baseScale = baseScale;
            this.maxScale = maxScale ;
            this.speedIncrease = speedIncrease;
            this.growSpeed = growSpeed;
            Init();
        }

		public Grow()
		{

		}

        #region IBehaviour Members

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            maxScale = sg.Settings["Grow_fMaxScale"].GetValueAsFloat();
            speedIncrease = sg.Settings["Grow_fSpeedIncrease"].GetValueAsFloat();
            growSpeed = sg.Settings["Grow_fGrowSpeed"].GetValueAsFloat();
            // baseScale comes from the shared fScale setting rather than a Grow key.
            baseScale = sg.Settings["fScale"].GetValueAsFloat();
        }

        public void Init()
		{
		}

		public void Update(int elapsedTime, MovableSprite s)
		{
			
            float healthRatio = (float)s.Health / (float)s.HealthMax;

            // Full health gives baseScale and zero health gives maxScale; for example, base 1, max
            // 2 and 25 of 100 health give 1.75.
            desiredScale = maxScale - healthRatio * (maxScale - baseScale);

            if (growing)
            {
                // growSpeed is scale per millisecond. Growing stops on the frame the scale reaches
                // the target, which can overshoot it by one step.
                s.Scale += growSpeed * elapsedTime;

                if (s.Scale >= desiredScale) growing = false;
            }
            else s.Scale = desiredScale;

            float sizeRatio = (maxScale - s.Scale) / (maxScale - baseScale);
            // Multiplying by sizeRatio scales all four channels, so the creature is fully white at
            // baseScale and fades out toward maxScale.
            s.Tint = Color.White * sizeRatio;
            
                
			// The health check keeps the division off zero. At half health the added speed is
			// twice speedIncrease per millisecond along the current direction.
			if(s.Velocity.Length() != 0 && s.Health > 0)
                s.Velocity += (float)s.HealthMax / (float)s.Health * speedIncrease * Vector2.Normalize(s.Velocity) * elapsedTime;
		}

		public void Receive(Message msg)
		{
            if(msg.msgType == (int)Msgs.collWithHealthBubble)
            {
                growing = true;
            }
		}

        #endregion

        #region IAttribute Members

		public World.IAttribute CloneDeep()
		{
			return new Grow(maxScale, speedIncrease, growSpeed, baseScale);
		}

        #endregion
    }
}
