/*
 * Reads the line-based level text files: enemy waves, props, background and foreground layers, and
 * the sound table. Each reader splits a line at ':' and ',' (props also at '.'), dispatches on the
 * first field, and returns empty results when the file is missing. Numbered keys such as 1Sprite
 * or 1Image are matched against a running counter, so entries must appear in order, and a key with
 * any other number is ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ParallaxMachine;
using Grodspelet.Creatures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using HelperMachine;

namespace Grodspelet.World
{
    /// <summary>
    /// Provides IO functionalines for a specific organization of the contents of level files.
    /// </summary>
    class LevelReader
    {
        /// <summary>
        /// Enemies:start,name,... adds a wave of cloned enemies, BossWave:start adds an empty boss
        /// wave, and SoundFX:start,name adds a sound wave. maxDepth is the largest StartingPoint
        /// among enemy and boss waves, so SoundFX waves are not counted.
        /// </summary>
        public List<Wave> ReadWaves(string filepath, Dictionary<string, Enemy> dict, int minAwayDist, int maxAwayDist, out int maxDepth)
        {
            maxDepth = 0;
            List<Wave> waveList = new List<Wave>();

            if (!File.Exists(filepath))
                return waveList;

            System.Random rand = HelperMachine.Random.Rand;

            int maxX = Grodspelet.ScreenBounds.Width;
            int maxY = Grodspelet.ScreenBounds.Height;
            string line;

            using (StreamReader leveldata = new StreamReader(filepath))
            {
                while (!leveldata.EndOfStream)
                {
                    line = leveldata.ReadLine();
                    string[] rowSplit = line.Split(new char[] { ':', ',' });

                    if (rowSplit[0] == "Enemies")
                    {
                        Wave w = new Wave(int.Parse(rowSplit[1]));

                        Enemy e;
                        for(int i = 2; i < rowSplit.Length; i++)
                        {
                            // Names missing from dict are skipped silently.
                            if(dict.TryGetValue(rowSplit[i].Trim(), out e))
                            {
                                Enemy t = (Enemy)e.CloneDeep();
                                // With height 720 and distances 100 to 300, y falls in 820 to
                                // 1019, beyond the screen height; Next throws
                                // ArgumentOutOfRangeException if minAwayDist exceeds maxAwayDist.
                                t.Position = new Vector2(
                                    rand.Next(0, maxX),
                                    rand.Next(minAwayDist, maxAwayDist) + maxY);

                                w.enemies.Add(t);
                            }
                        }

                        waveList.Add(w);

                        maxDepth = Math.Max(maxDepth, w.StartingPoint);
                    }

                    if (rowSplit[0] == "BossWave")
                    {
                        Wave w = new Wave(int.Parse(rowSplit[1]));
                        w.boss = true;
                        
                        waveList.Add(w);

                        maxDepth = Math.Max(maxDepth, w.StartingPoint);
                    }
                    else if (rowSplit[0] == "SoundFX")
                        waveList.Add(new Wave(int.Parse(rowSplit[1]), rowSplit[2].Trim()));
                }
            }

            return waveList;
        }

        /// <summary>
        /// Each prop is a block of 1Sprite, 1Layer, an optional 1Anim and then 1Position; Position
        /// stores the prop and advances the prefix to 2. Sprite must come first in each block,
        /// since the other keys write to nextObject.
        /// </summary>
        public void ReadProps(string filepath, ParallaxManager parallax, 
            ref List<Sprite> props, ref List<Sprite> propsF)
        {
            if (!File.Exists(filepath))
                return;
                                                                               
            System.Random rand = new System.Random();

            int rowindex = 1;
            int maxX = Grodspelet.ScreenBounds.Width;
            string initPath = "";
            Props nextObject = null;
            string full = "";
            Layer l = null;
            bool isForeground = false;

            using (StreamReader propsdata = new StreamReader(filepath))
            {
                string line;

                while (!propsdata.EndOfStream)
                {
                    line = propsdata.ReadLine();
                    // Because '.' also splits, an asset name is cut at its first dot.
                    string[] rowSplit = line.Split(new char[] { ':', ',', '.' });

                    if (rowSplit[0] == rowindex + "Sprite")
                    {
                        full = initPath + rowSplit[1].Trim();
                        nextObject = new Props(ObjectArt.doodle, Vector2.Zero, Grodspelet.content.Load<Texture2D>(full), 0);
                    }
                    else if (rowSplit[0] == rowindex + "Layer")
                    {
                        // F picks the first foreground layer and leaves depth unset; any other
                        // value is a background layer index, and First throws
                        // InvalidOperationException when none matches.
                        if (rowSplit[1] == "F")
                        {
                            l = parallax.Foreground[0];
                            isForeground = true;
                        }
                        else
                        {
                            l = parallax.Background.First(f => f.index == int.Parse(rowSplit[1]));
                            isForeground = false;

                            // Higher indices get lower depth: index 2 gives 1 - 0.0002 - 0.00005 =
                            // 0.99975.
                            nextObject.Depth = 1 - l.index*0.0001f - 0.00005f;
                        }

                        if (rowSplit.Length > 2)
                        {
                            // Optional flag: N stops all parallax, X keeps only x parallax, and Y
                            // keeps only y.
                            if (rowSplit[2] == "N")
                                nextObject.parallaxing = false;
                            else if (rowSplit[2] == "X")
                                nextObject.parallaxingY = false;
                            else if (rowSplit[2] == "Y")
                                nextObject.parallaxingX = false;
                            
                        }

                        nextObject.layer = l;
                    }
                    else if (rowSplit[0] == rowindex + "Anim")
                        nextObject.AddAnimation(AnimationType.Idle, AnimationDir.None, int.Parse(rowSplit[1]), int.Parse(rowSplit[2]), int.Parse(rowSplit[3]), int.Parse(rowSplit[4]), int.Parse(rowSplit[5]), new Point(int.Parse(rowSplit[6]), int.Parse(rowSplit[7])), full, true);
                    else if (rowSplit[0] == rowindex + "Position")
                    {
                        // With one value, x is random across the screen and y is the given value;
                        // with two values, both x and y are given.
                        if (rowSplit.Length == 2) 
                            nextObject.Position = new Vector2(rand.Next(0, maxX), int.Parse(rowSplit[1]));
                        else
                            nextObject.Position = new Vector2(int.Parse(rowSplit[1]), int.Parse(rowSplit[2]));

                        if (isForeground)
                            propsF.Add(nextObject);
                        else
                            props.Add(nextObject);

                        rowindex++;
                    }
                    else if (rowSplit[0] == "InitPath")
                        initPath = rowSplit[1].Trim();
                }
            }
        }

        /// <summary>
        /// Background layers use numbered nImage and nSpeed keys with separate counters starting at
        /// 1; foreground uses unnumbered FImage and FSpeed keys with indices from 10000. Each image
        /// line takes the speed from the latest speed line of either kind, so a speed line must
        /// come before the images it applies to, and until then the speed is zero.
        /// </summary>
        public void ReadBackgrounds(string filepath, out List<Layer> background, out List<Layer> foreground)
        {
            background = new List<Layer>();
            foreground = new List<Layer>();

            if (!File.Exists(filepath))
                return;

            string initPath = "";
            string[] rowSplit;

            int layerSpeedCount = 1;
            int layerImageCount = 1;
            int fLayerCount = 10000;
            int fSpeedCount = 10000;

            BasicParts.Vector2 layerSpeed = BasicParts.Vector2.Zero;

            using (StreamReader leveldata = new StreamReader(filepath))
            {
                while (!leveldata.EndOfStream)
                {
                    rowSplit = leveldata.ReadLine().Split(new char[] { ':', ',' });

                    if (rowSplit[0] == layerImageCount + "Image")
                        BackgroundAddImage(ref background, rowSplit, initPath, layerSpeed, ref layerImageCount);
                    else if (rowSplit[0] == "FImage")
                        BackgroundAddImage(ref foreground, rowSplit, initPath, layerSpeed, ref fLayerCount);
                    else if (rowSplit[0] == layerSpeedCount + "Speed")
                        BackgroundSetSpeed(rowSplit, ref layerSpeed, ref layerSpeedCount);
                    else if (rowSplit[0] == "FSpeed")
                        BackgroundSetSpeed(rowSplit, ref layerSpeed, ref fSpeedCount);
                    else if (rowSplit[0] == "InitPath")
                        initPath = rowSplit[1].Trim();
                }
            }
        }

        private void BackgroundAddImage(ref List<Layer> layers, string[] rowSplit, string initPath, BasicParts.Vector2 layerSpeed, ref int layerIndex)
        {
	        /*
	         * Exempel på linje:
	         * 1Image:Grodspelet\stars_1024,Grodspelet\stars_1024,Grodspelet\stars_1024,Grodspelet\stars_1024
	        */
            int yoffset = 0;
            // One row, with one column for each listed image.
            Image[,] tempImg = new Image[1, rowSplit.Length - 1];

            for (int i = 1; i < rowSplit.Length; i++)
            {
                Texture2D texture = Grodspelet.content.Load<Texture2D>(initPath + rowSplit[i].Trim());
                // Example: a screen width of 1280 and a texture width of 1024 give an offset of
                // 128.
                float offset = (Grodspelet.ScreenBounds.Width - texture.Width) / 2; // Center the background in the middle of the screen.
                tempImg[0, i - 1] = new Creatures.Background(new Vector2(offset, yoffset),
                    new Point(texture.Width, texture.Height), texture);
                // Images stack downward: three textures 1024 high sit at y 0, 1024 and 2048.
                yoffset += texture.Height;
            }

            // The post-increment makes the next numbered Image key the one expected.
            layers.Add(new Layer(tempImg, layerSpeed, layerIndex++));
        }

        private void BackgroundSetSpeed(string[] rowSplit, ref BasicParts.Vector2 layerSpeed, ref int speedIndex)
        {
	        /*
	         * Exempel på linje:
	         * 1Speed:-0.3,-0.2
	        */
            layerSpeed = new BasicParts.Vector2(ParseFloat(rowSplit[1]), ParseFloat(rowSplit[2]));
            // Advancing the counter makes the next expected key 2Speed, 3Speed and so on; the
            // FSpeed match does not use the counter.
            speedIndex++;
        }

        /// <summary>
        /// Parses the number as written, with '.' as the decimal point whatever the machine's
        /// culture: "-0.3" gives -0.3 and "0.25" gives 0.25.
        /// </summary>
        private float ParseFloat(string s)
        {
            return float.Parse(s.Trim(), System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A line starting with a letter names a Msgs group, and each following line of the form
        /// -art:sound adds an ObjectArt to sound-name entry to the latest group. Dictionary.Add
        /// throws ArgumentException on a duplicate group, or on a duplicate art within a group.
        /// </summary>
        public Dictionary<Msgs, Dictionary<ObjectArt, string>> ReadSounds(string filepath)
        {
            Dictionary<Msgs, Dictionary<ObjectArt, string>> dict = new Dictionary<Msgs, Dictionary<ObjectArt, string>>();
            
            if (!File.Exists(filepath))
                return dict;


            string line;
            string[] rowSplit;
            Msgs key = Msgs.quit;
            ObjectArt val = ObjectArt.na;

            using (StreamReader sounddata = new StreamReader(filepath))
            {
                while (!sounddata.EndOfStream)
                {
                    line = sounddata.ReadLine();

                    if (line.Length == 0)
                        continue;

                    if (char.IsLetter(line, 0))
                    {
                        if (Converters.EnumTryParse<Msgs>(line, out key))
                            dict.Add(key, new Dictionary<ObjectArt, string>());
                    }
                    else if (line[0] == '-')
                    {
                        // Splitting -frog:croak at ':' and '-' gives an empty first field, then
                        // frog and croak, so a sound name that contains '-' is cut there.
                        rowSplit = line.Split(new char[] { ':', '-' });

                        if (Converters.EnumTryParse<ObjectArt>(rowSplit[1].Trim(), out val))
                            dict[key].Add(val, rowSplit[2].Trim());
                    }
                }
            }

            return dict;
        }
    }
}
