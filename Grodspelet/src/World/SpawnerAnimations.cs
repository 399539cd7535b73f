using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using AnimationXMachine;
using EasyConfig;

namespace Grodspelet.World
{
    partial class Spawner
    {
        /// <summary>
        /// Builds a sprite's animations from its settings group. "Animations" lists the types, all
        /// cut from the sGraphics texture in frames of "i2FrameSize" (width, height). Each type T
        /// reads "i4AnimT" = row of the sheet, number of frames, frame delay in ms, looping (1) or
        /// not (0). Every animation is stored under the direction None.
        /// </summary>
        private Dictionary<AnimationType, Dictionary<AnimationDir, Animation>> SetupAnimations(SettingsGroup sg)
        {
            var animations = new Dictionary<AnimationType, Dictionary<AnimationDir, Animation>>();
            string texturePath = sg.Settings["sGraphics"].GetValueAsString();
            Texture2D texture = Grodspelet.content.Load<Texture2D>(texturePath);
            int[] frameSize = sg.Settings["i2FrameSize"].GetValueAsIntArray();

            foreach (string name in sg.Settings["Animations"].GetValueAsStringArray())
            {
                AnimationType type = (AnimationType)Enum.Parse(typeof(AnimationType), name);
                int[] anim = sg.Settings["i4Anim" + name].GetValueAsIntArray();
                animations.Add(type, new Dictionary<AnimationDir, Animation>
                {
                    { AnimationDir.None, new Animation(anim[2], anim[1], frameSize[1], frameSize[0], 1,
                        new Point(0, anim[0] * frameSize[1]), texturePath, texture, anim[3] != 0) }
                });
            }
            return animations;
        }
    }
}
