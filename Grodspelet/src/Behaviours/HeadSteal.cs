using System;
using System.Linq;
using Grodspelet.World;
using MessageMachine;
using Microsoft.Xna.Framework;
using Grodspelet.Creatures;
using EasyConfig;

namespace Grodspelet.Behaviours
{
    /// <summary>
    /// Locks a jelly or moose with a colliding enemy for stopTime. When that ends, both are
    /// reported killed and replaced by two new enemies with swapped kinds.
    /// </summary>
    class HeadSteal : IBehaviour, ISubscriber, IAttribute
    {
        private Boolean active = true;

        private float bounceOffVel;
        private int stopTime;
        private int stopTimer;
        private int immuneTime;
        private int immuneTimer;
        private MovableSprite other;

        public HeadSteal(int stopTime, int immuneTime, float bounceOffVel)
        {
            this.stopTime = stopTime;
            this.immuneTime = immuneTime;
            this.bounceOffVel = bounceOffVel;
            Init();
        }

        public HeadSteal()
        {
        }

        public void Setup(SettingsGroup sg)
        {
            stopTime = sg.Settings["HeadSteal_iStopTime"].GetValueAsInt();
            immuneTime = sg.Settings["HeadSteal_iImmuneTime"].GetValueAsInt();
            bounceOffVel = sg.Settings["HeadSteal_fBounceOffVel"].GetValueAsFloat();
        }

        /// <summary>
        /// Starting immune stops a freshly spawned behaviour from reacting to the collision that
        /// created it. The SetActive subscription is made here, so every instance made through the
        /// constructor listens.
        /// </summary>
        public void Init()
        {
            stopTimer = 0;
            immuneTimer = immuneTime;
            MessagePasser.Subscribe((int)Msgs.SetActive, this);
        }

        public void Update(int elapsedTime, MovableSprite s)
        {
            if (this.active)
            {
                // stopTimer only counts down while not immune, and Receive ignores collisions
                // unless both timers are 0.
                if (this.immuneTimer != 0)
                {
                    this.immuneTimer -= elapsedTime;
                    if (this.immuneTimer <= 0)
                    {
                        this.immuneTimer = 0;
                        return;
                    }
                }
                else if (this.stopTimer != 0)
                {
                    // Runs every frame while a steal is pending, until the timer crosses 0.
                    this.stopTimer -= elapsedTime;              
                    if (this.stopTimer <= 0)
                    {
                        // Define the new objects to spawn
                        ObjectArt fArt, sArt;

                        // Check which two goes to the new enemies, and create them
                        if (s.Art == ObjectArt.jelly)
                        {
                            // A jelly owner yields a moose; any other owner yields a pMoose. The
                            // second spawn is a jelly if the partner was a moose or fastMoose,
                            // otherwise a pJelly.
                            fArt = ObjectArt.moose;
                            if (other.Art == ObjectArt.moose || other.Art == ObjectArt.fastMoose)
                                sArt = ObjectArt.jelly;
                            else
                                sArt = ObjectArt.pJelly;
                        }
                        else
                        {
                            fArt = ObjectArt.pMoose;
                            if (other.Art == ObjectArt.moose || other.Art == ObjectArt.fastMoose)
                                sArt = ObjectArt.jelly;
                            else
                                sArt = ObjectArt.pJelly;
                        }
                        // Clone
                        Enemy me1 = (Enemy)ObjectManager.spriteDict[fArt].sprite.CloneDeep();
                        Enemy me2 = (Enemy)ObjectManager.spriteDict[sArt].sprite.CloneDeep();

                        // Copy stuff
                        me1.CopyFrom((Enemy)s);
                        // me1 takes the owner's state and me2 the partner's. me1's health is then
                        // replaced by the partner's health.
                        me2.CopyFrom((Enemy)other);

                        // Set correct health
                        me1.Health = other.Health;

                        //Set alive
                        me1.Alive = me2.Alive = true;

                        // Add
                        ObjectManager.currentWave.enemies.Add(me1);
                        ObjectManager.currentWave.enemies.Add(me2);
                        
                        // Kill em
                        MessagePasser.Send(new Message((int)Msgs.EnemyKilled, s, this));
                        // Both originals are reported killed only after their replacements are in
                        // the wave.
                        MessagePasser.Send(new Message((int)Msgs.EnemyKilled, other, this));

                        // Bounce em!!!
                        me1.modVelocity = bounceOffVel * Vector2.Normalize(me1.Position - me2.Position);
                        // me1 gets a push of length bounceOffVel away from me2, while me2 is left
                        // at rest.
                        me2.Velocity = Vector2.Zero;
                        me2.modVelocity = Vector2.Zero;

                        // And stop freezing them
                        s.lockPosition = other.lockPosition = false;

                        // Get out of this state
                        this.stopTimer = 0;

                        // Re-entering immunity blocks another steal for immuneTime after each
                        // split.
                        this.immuneTimer = this.immuneTime;
                    }
                }
            }
        }

        public void Receive(Message msg) // If a character dies, they need to be deactivated BEFORE this call
        {
            if (msg.msgType == (int)Msgs.SetActive) // Deactivate this behaviour
            {
                // Make sure this behaviour does not receive it's own message
                if (msg.sender != this)
                    this.active = (Boolean)msg.extraInfo;
            }
            else if (active == true && stopTimer == 0 && immuneTimer == 0) 
            {
                // other is never in a lock or in a Pulldown grab (isGrabbing), so an enemy
                // dragging a victim is never taken.
                if (msg.msgType == (int)Msgs.collWithJelly) // Other has collided with this jelly. If the other has already been hit by another jelly, nothing should happen.
                {
                    other = (MovableSprite)msg.extraInfo;
                    // If not a candidate for stealing, return
                    if (other.lockPosition == true) return;
                    if (((Enemy)other).isGrabbing == true) return;
                    
                    //this has tp be an JELLY, otherwise a PJELLY or something would be head-stolen as well. Same goes with moose below.
                    Enemy senderEnemy = (Enemy)msg.sender;
                    if(senderEnemy.Art == ObjectArt.pJelly)
                        return;

                    //if "this" already is grabbed by another enemy, one can not grab THAT enemy.
                    if (senderEnemy.lockPosition == true)
                        return;
                    
                    // Else..
                    // Lock positions
                    this.stopTimer = this.stopTime;
                    ((Enemy)msg.sender).lockPosition = other.lockPosition = true;

                    // Define the distance from the sender to the other sprite.
                    Vector2 distance = ((Enemy)msg.sender).Position + 
                       Vector2.Normalize(Vector2.Transform(((Enemy)msg.sender).Velocity, Quaternion.CreateFromYawPitchRoll(0.0f, 0.0f, MathHelper.PiOver2))) * 40 - other.Position;

                    // Set the translation velocity
                    MessagePasser.Send(new Message((int)Msgs.HeadStealTranslation, new BasicParts.Tuple<Vector2, int>((distance / stopTime), stopTime), this, other));

                    // Stop both objects
                    ((Enemy)msg.sender).Velocity = Vector2.Zero;
                    ((Enemy)msg.sender).modVelocity = Vector2.Zero;
                    // Zeroing comes after the offset above because that offset reads the sender's
                    // velocity. Dividing by stopTime gives a per-unit velocity: an offset of (80,
                    // 0) with stopTime 400 moves other by (0.2, 0) per unit.
                    other.Velocity = Vector2.Zero;
                    other.modVelocity = Vector2.Zero;
                }
                else if (msg.msgType == (int)Msgs.collWithMoose) // Other has collided with this moose. If the other has already been hit by another moose, nothing should happen.
                {
                    other = (MovableSprite)msg.extraInfo;
                    // If not a candidate for stealing, return
                    if (other.lockPosition == true) return;
                    if (((Enemy)other).isGrabbing == true) return;

                    //this has to be a MOOSE, otherwise a PMOOSE or something could be head-stolen as well. Same goes with jelly above.
                    Enemy senderEnemy = (Enemy)msg.sender;
                    // A pMoose sender is rejected here, as the jelly branch rejects a pJelly.
                    if (senderEnemy.Art == ObjectArt.pMoose)
                        return;

                    //if "this" already is grabbed by another enemy, one can not grab THAT enemy.
                    if (senderEnemy.lockPosition == true)
                        return;

                    // Else..
                    // Lock positions
                    this.stopTimer = this.stopTime;

                    // Definetly no moving for either enemy at the time of the stealing
                    ((Enemy)msg.sender).Velocity = Vector2.Zero;
                    ((Enemy)msg.sender).modVelocity = Vector2.Zero;
                    // Unlike the jelly case, the offset sent below is straight onto the sender's
                    // position, so velocities can be cleared first.
                    other.Velocity = Vector2.Zero;
                    other.modVelocity = Vector2.Zero;

                    // Also, no moving them places. The behaviour itself takes care of binding the sprites in the right way
                    ((Enemy)msg.sender).lockPosition = other.lockPosition = true;

                    // Send the message for the behaviours to listen to
                    MessagePasser.Send(new Message((int)Msgs.MooseHeadStealTranslation, new BasicParts.Tuple<Vector2, int>((((Enemy)msg.sender).Position - other.Position) / stopTime, stopTime), this, other));
                }
            }
        }

        public IAttribute CloneDeep()
        {
            return new HeadSteal(this.stopTime, this.immuneTime, this.bounceOffVel);
        }
    }
}
