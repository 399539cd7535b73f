/*
 * Drains a creature's health over time and reports when it crosses a low-health threshold. Update
 * lowers health each frame and sends nearDeath with true once on dropping below
 * desperateThreshold, and with false once on climbing back. At zero health it calls Suffocate
 * until that reports success. A health-bubble collision clears the suffocating flag, so Suffocate
 * is tried again. Setting active to false stops all of it.
 */
using Grodspelet.Creatures;
using Microsoft.Xna.Framework;
using MessageMachine;
using Grodspelet.World;

namespace Grodspelet.Behaviours
{
    class Drown : IBehaviour, ISubscriber
    {
        /// <summary>
        /// Health lost per millisecond.
        /// </summary>
        private int HealthDecSpeed;
        private int desperateThreshold;
        private bool suffocating;
        private bool isDesperate;
        public bool active;

		public Drown(int HealthDecSpeed, int desperateThreshold)
		{
            this.HealthDecSpeed = HealthDecSpeed;
            this.desperateThreshold = desperateThreshold;
            Init();
        }

		public Drown()
		{

		}

        #region IBehaviour Members

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            HealthDecSpeed = sg.Settings["Drown_iHealthDecSpeed"].GetValueAsInt();
            desperateThreshold = sg.Settings["Drown_iDesperateThreshold"].GetValueAsInt();
        }

        public void Init()
		{
            suffocating = false;
            isDesperate = false;
            active = true;
		}
        
		public void Update(int elapsedTime, MovableSprite s)
		{
            if (!active)
                return;

            if (s.Health > 0)
            {
                // Any frame with health left ends suffocation.
                suffocating = false;

                s.HealthDecrease(HealthDecSpeed * elapsedTime);

                // The flag makes each crossing send one message. With a threshold of 30, health
                // going from 31 to 29 sends true once, and only a later rise to 30 or more sends
                // false.
                if (s.Health < desperateThreshold)
                {
                    if (!isDesperate)
                    {
                        isDesperate = true;
                        s.SetNextAnimType(AnimationType.NearDeath);

                        MessagePasser.Send(new Message((int)Msgs.nearDeath, true, this));
                    }
                }
                else if (isDesperate)
                {
                    isDesperate = false;
                    s.SetNextAnimType(AnimationType.Idle);

                    MessagePasser.Send(new Message((int)Msgs.nearDeath, false, this));                    
                }
            }
            else if (!suffocating)
            {
                // Repeated each frame until Suffocate returns true. After that it isn't called
                // again until a health bubble or regained health clears the flag.
                suffocating = s.Suffocate();
            }
		}

		public void Receive(Message msg)
		{
            if (suffocating)
            {
                switch ((Msgs)msg.msgType)
                {
                    case Msgs.collWithHealthBubble:
                        suffocating = false;
                        break;
                }
            }
		}

        #endregion

        #region IAttribute Members

		public World.IAttribute CloneDeep()
		{
			// The copy starts with active true and neither flag set, since the constructor calls
			// Init.
			return new Drown(HealthDecSpeed, desperateThreshold);
		}

        #endregion
    }
}
