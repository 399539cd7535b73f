/*
 * Makes its owner release poison at intervals that shrink with the owner's health fraction, but
 * never shorter than freqMin. Each release sends a playerPoison message with the owner's position.
 * A collision with a health bubble is answered with a healthBubbleHit message.
 */
using MessageMachine;
using Grodspelet.World;

namespace Grodspelet.Behaviours
{
    class SpawnPoison : IBehaviour
    {
        int freq;
        int timer;
        int freqMin;

        public SpawnPoison(int spawnFreq, int spawnFreqMin)
        {
            freq = spawnFreq;
            freqMin = spawnFreqMin;
            this.Init();
        }

        public SpawnPoison() { }

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            freq = sg.Settings["SpawnPoison_iFreq"].GetValueAsInt();
            freqMin = sg.Settings["SpawnPoison_iMinFreq"].GetValueAsInt();
        }

        public void Init()
        {
        }

        public void Update(int elapsedTime, Creatures.MovableSprite s)
        {
            timer += elapsedTime;
            // The threshold is freq times health over max health, floored by freqMin; with freq
            // 2000 and freqMin 500, health 50/100 fires at 1000, while health 10/100 gives 200 but
            // still waits for 500.
            if (timer >= freqMin && timer >= (freq * ((float)s.Health / (float)s.HealthMax)))
            {
                timer = 0;
                MessagePasser.Send(new Message((int)Msgs.playerPoison, s.Position, s));
            }
        }

        public void Receive(Message msg)
        {
            switch ((Msgs)msg.msgType)
            {
                case Msgs.collWithHealthBubble:
                    MessagePasser.Send(new Message((int)Msgs.healthBubbleHit, ((Creatures.Bubble)msg.extraInfo).Position, this));
                    break;
            }
        }

        public IAttribute CloneDeep()
        {
            return new SpawnPoison(freq, freqMin);
        }
    }
}
