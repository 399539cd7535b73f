/*
 * Runs a death that plays the Death animation and then deletes the sprite. StartDying marks the
 * death and may spawn a leg. Update keeps requesting the Death animation and records the sprite.
 * Receive deletes that recorded sprite when an AnimationComplete message arrives while dying.
 */
using Microsoft.Xna.Framework;

using EasyConfig;
using MessageMachine;
using HelperMachine;
using Grodspelet.Creatures;
using Grodspelet.Baubles;
using Grodspelet;
using Grodspelet.World;

namespace Grodspelet.Deaths
{
    class DPoof : IDeath, ISubscriber
    {
        private bool isDying;
        private MovableSprite user;
        private bool dropsLegs;

        public DPoof(bool dropsLegs)
        {
            this.dropsLegs = dropsLegs;

            Init();
        }

        /// <summary>
        /// Empty constructor
        /// </summary>
        public DPoof() { }

        public void Setup(SettingsGroup sg)
        {
            dropsLegs = sg.Settings["DPoof_bDropsLegs"].GetValueAsBool();
        }

        public void Init()
        {
            isDying = false;
        }

        public void StartDying(Vector2 startPosition, Vector2 startVelocity)
        {
            isDying = true;
            // No leg is spawned while the boss is dying, even when dropsLegs is set.
            if (dropsLegs && !World.GameState.BossIsDying)
                MessagePasser.Send(new Message((int)MsgTypes.LegSpawn, startPosition, this));
        }

        public void Update(int elapsedTime, MovableSprite s)
        {
            //If the thing should be dying, update animation to prepare it being Die:d
            if (isDying)
            {
                s.SetNextAnimType(AnimationType.Death);
                user = s;
            }

            //Update the animation according to the current animationtype
            s.UpdateAnimation(elapsedTime);

            // Animation and baubles advance on every update, dying or not.
            s.baubles.ForEach(b => b.Update(elapsedTime, s));
        }

        public void Receive(Message msg)
        {
            // Any AnimationComplete message is accepted here. Clearing isDying first stops a
            // second deletion request.
            if (isDying && msg.msgType == (int)MsgTypes.AnimationComplete)
            {
                isDying = false;
                MessagePasser.Send(new Message((int)MsgTypes.DeleteObject, user, this));
            }
        }

        public IAttribute CloneDeep()
        {
            return new DPoof(dropsLegs);
        }
    }
}
