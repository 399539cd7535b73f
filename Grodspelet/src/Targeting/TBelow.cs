/*
 * A targeting rule that moves the desired Y to at least closestDistance below the given point, and
 * never above topCoord. Its values come from a settings group or from the constructor. When
 * desperate is set, Init subscribes to moveSpawnLine, and that message removes the topCoord limit.
 * The argument constructor calls Init itself, but Setup does not.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using MessageMachine;
using EasyConfig;

namespace Grodspelet.Targeting
{
	class TBelow : ITarget, ISubscriber, World.IAttribute
	{
		int topCoord;
		int closestDistance;
		bool desperate;

		public TBelow(int topCoord, int closestDistance, bool desperate)
		{
			this.topCoord = topCoord;
			this.closestDistance = closestDistance;
			this.desperate = desperate;

			Init();
		}

		public TBelow()
		{

		}

		#region Methods
		public void Setup(SettingsGroup sg)
		{
            topCoord = sg.Settings["TBelow_iTopCoord"].GetValueAsInt();
            closestDistance = sg.Settings["TBelow_iClosestDistance"].GetValueAsInt();
            desperate = sg.Settings["TBelow_bDesperate"].GetValueAsBool();
		}

		#region Update
		public void Init()
		{
			if (desperate)
			{
				MessagePasser.Subscribe((int)Msgs.moveSpawnLine, this);
			}
		}

		/// <summary>
		/// X is kept as it is. Example: topCoord 100, closestDistance 50: Y 20 gives 100, and Y 200
		/// gives 250.
		/// </summary>
		public Vector2 UpdateDesiredPosition(Vector2 pos)
		{
			return new Vector2(pos.X, Math.Max(topCoord, pos.Y + closestDistance));
		}
		#endregion
		#endregion
		#region ISubscriber Members

		public void Receive(Message msg)
		{
			if (msg.msgType == (int)Msgs.moveSpawnLine)
			{
				// With Int32.MinValue, Math.Max always picks pos.Y + closestDistance.
				topCoord = Int32.MinValue;
			}
		}

		#endregion
		#region IAttribute Members

		/// <summary>
		/// The copy keeps the current topCoord, even after it has been lowered. Its constructor
		/// calls Init, so a desperate copy subscribes itself.
		/// </summary>
		public World.IAttribute CloneDeep()
		{
			return new TBelow(topCoord, closestDistance, desperate);
		}

		#endregion
	}
}
