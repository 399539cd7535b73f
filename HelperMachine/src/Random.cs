/*
 * Holds one System.Random instance shared across the whole program.
 */
using System;

namespace HelperMachine
{
    public static class Random
    {
        public static System.Random Rand = new System.Random();
    }
}
