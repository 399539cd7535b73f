/*
 * Holds one wave: the starting point at which it applies, its list of enemies, a sound name that
 * is empty unless one is given, and a flag marking a boss wave.
 */
using System.Collections.Generic;
using Grodspelet.Creatures;

namespace Grodspelet.World
{
    class Wave
    {
        public int StartingPoint { get; private set; }
        public List<Enemy> enemies;
        public string sound;
        public bool boss;

        public Wave(int startingPoint)
        {
            this.StartingPoint = startingPoint;
            this.sound = "";
            this.enemies = new List<Enemy>();
        }

        public Wave(int startingPoint, string sound)
        {
            this.StartingPoint = startingPoint;
            this.sound = sound;
            this.enemies = new List<Enemy>();
        }
    }
}
