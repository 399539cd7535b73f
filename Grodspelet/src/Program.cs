/*
 * Entry point: builds the Grodspelet game and runs it; a static Logger is created before Main
 * runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EasyConfig;
using ShaderMachine;
using MessageMachine;
using Grodspelet.World;
using Grodspelet.Controllers;

namespace Grodspelet
{
    static class Program
    {
        static Logger logger = new Logger();
        static void Main(string[] args)
        {
            new Grodspelet().Run();
        }
    }
}
