/*
 * Provides a targeting strategy that aims straight at the given position: UpdateDesiredPosition
 * returns its argument unchanged. It holds no state, so Setup, Init and Receive do nothing and a
 * clone is just a new instance.
 */
using Grodspelet.World;
using Grodspelet.Behaviours;
using Grodspelet.Creatures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using HelperMachine;
using MessageMachine;

namespace Grodspelet.Targeting
{
    class TDirect : ITarget
    {

        #region ITarget Members

        public void Setup(EasyConfig.SettingsGroup sg)
        {
            return;
        }

        public void Init()
        {
            return;
        }

        public Vector2 UpdateDesiredPosition(Vector2 pos)
        {
            return pos;
        }

        public void Receive(Message msg)
        {
        }

        #endregion

        #region IAttribute Members

        public World.IAttribute CloneDeep()
        {
            return new TDirect();
        }

        #endregion
    }
}
