using BasicParts;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ParallaxMachine{
    public class ParallaxManager
    {
        public List<Layer> Background, Foreground;
        public ParallaxManager()
        {
            Background = new List<Layer>();
            Foreground = new List<Layer>();
        }

        /// <summary>
        /// updates all the layers of parallaxes
        /// </summary>
        /// <param name="camMovement">the actual movement of the camera</param>
        public void Update(Vector2 camMovement)
        {
            UpdateLayers(Background, camMovement);
            UpdateLayers(Foreground,camMovement);
        }


        private void UpdateLayers(List<Layer> layers, Vector2 camMovement)
        {
            foreach (Layer layer in layers)
            {
                Vector2 speed = layer.speed;
                Point size = layer.size;
                // This multiplies component by component. A speed of (0.5, 0.2) and a camera move
                // of (10, 10) give (5, 2), so smaller speeds make a layer look farther away.
                Vector2 parallaxMovement = camMovement * speed;
                // Rounding the step to two decimals keeps float drift from building up over many
                // frames, so the wrap checks below compare against stable values.
                parallaxMovement.Y = (float)Math.Round(parallaxMovement.Y, 2);
                // Dimension 0 of the array is the column (x) and dimension 1 is the row (y), in
                // every loop of this file.
                var ys = layer.backgrounds.GetLength(1);
                for (int y = 0; y < ys; y++)
                {
                    var xs = layer.backgrounds.GetLength(0);
                    for (int x = 0; x < xs; x++)
                    {
                        var background = layer.backgrounds[x, y];
                        // Subtracting moves the tiles against the camera's direction.
                        background.Position -= parallaxMovement;
                        // The position is rounded again after the subtraction, so drift cannot
                        // accumulate in stored positions either.
                        background.Position.Y = (float)Math.Round(background.Position.Y, 2);
                        // A tile that has scrolled fully above the top jumps down by the layer's
                        // total height. With three rows of height 200 (size.Y 600), a tile at Y
                        // -201 moves to 399.
                        if (background.Position.Y < -background.Size.Y)
                        {
                            background.Position += new Vector2(0, size.Y);
                        }
                        else if (background.Position.Y > size.Y - background.Size.Y)
                        {
                            background.Position -= new Vector2(0, size.Y);
                        }
                    }

                }
            }
        }


        /// <summary>
        /// updates an object to fit actual position of camera
        /// </summary>
        /// <param name="x">posX</param>
        /// <param name="y">posY</param>
        /// <param name="layer">layer to calculate movement</param>
        /// <param name="camMovement">the actual movement of the camera</param>
        public void UpdateObject(ref float x,ref float y, Layer layer, Vector2 camMovement)
        {
            // The object moves against the camera by the movement scaled by the layer speed, as the
            // layer's tiles do, and only X and Y are touched.
            x -= layer.speed.X * camMovement.X;
            y -= layer.speed.Y * camMovement.Y;
        }

        /// <summary>
        /// add a background to the game
        /// </summary>
        /// <param name="layer">layer</param>
        public void AddBackgroundLayer(Layer layer)
        {
            Background.Add(layer);
        }


        /// <summary>
        /// add a background to the game
        /// </summary>
        /// <param name="backgrounds">background array</param>
        /// <param name="speed">sidewards speed(good for forward camera)</param>
        /// <param name="index">index of the layer</param>
        public void AddBackgroundLayer(Image[,] backgrounds, Vector2 speed, int index)
        {
            Background.Add(new Layer(backgrounds, speed, index));
        }

        /// <summary>
        /// add a foreground to the game
        /// </summary>
        /// <param name="layer">layer</param>
        public void AddForegroundLayer(Layer layer)
        {
            Foreground.Add(layer);
        }

        /// <summary>
        /// add a foreground to the game
        /// </summary>
        /// <param name="foregrounds">foreground array</param>
        /// <param name="speed">sidewards speed(good for forward camera)</param>
        /// <param name="index">index of the layer</param>
        public void AddForegroundLayer(Image[,] foregrounds, Vector2 speed, int index)
        {
            Foreground.Add(new Layer(foregrounds, speed, index));
        }

        /// <summary>
        /// add a background into a layer
        /// </summary>
        /// <param name="background">image to add</param>
        /// <param name="layer">layer to add to</param>
        /// <param name="yIndex">index in y direction</param>
        /// <returns>if successful</returns>
        public bool AddBackground(Image background, Layer layer, int yIndex)
        {
            layer.backgrounds[layer.backgrounds.GetLength(0) - 1, yIndex] = background;
            return true;
        }

        /// <summary>
        /// add a background into a layer
        /// </summary>
        /// <param name="background">image to add</param>
        /// <param name="layerIndex">layer to add</param>
        /// <param name="yIndex">index in y direction</param>
        /// <returns>if successful</returns>
        public bool AddBackground(Image background, int layerIndex, int yIndex)
        {
            // Only the first layer with this index is used. If none matches, the method returns
            // false and changes nothing.
            var layer = Background.FirstOrDefault(l => l.index == layerIndex);
            if (layer == null)
                return false;

            layer.backgrounds[layer.backgrounds.GetLength(0) - 1, yIndex] = background;
            return true;
        }

        /// <summary>
        /// add a foregrund into a layer
        /// </summary>
        /// <param name="foreground">image to add</param>
        /// <param name="layer">layer to add to</param>
        /// <param name="yIndex">index in y direction</param>
        /// <returns>if successful</returns>
        public bool AddForeground(Image foreground, Layer layer, int yIndex)
        {
            layer.backgrounds[layer.backgrounds.GetLength(0) - 1, yIndex] = foreground;
            return true;
        }

        /// <summary>
        /// add a foreground into a layer
        /// </summary>
        /// <param name="foreground">image to add</param>
        /// <param name="layerIndex">layer to add</param>
        /// <param name="yIndex">index in y direction</param>
        /// <returns>if successful</returns>
        public bool AddForeground(Image foreground, int layerIndex, int yIndex)
        {
            // Only the first foreground layer with this index is used. If none matches, the method
            // returns false.
            var layer = Foreground.FirstOrDefault(l => l.index == layerIndex);
            if (layer == null)
                return false;

            layer.backgrounds[layer.backgrounds.GetLength(0) - 1, yIndex] = foreground;
            return true;
        }

        /// <summary>
        /// removes a whole background layer
        /// </summary>
        /// <param name="layerIndex">index of layer</param>
        public void RemoveBackgroundLayer(int layerIndex)
        {
            // Every layer with this index is dropped, not just the first. The field is then
            // pointed at a new list, so code still holding the old list keeps seeing the removed
            // layers.
            var newList = new List<Layer>(Background.Count);
            foreach (Layer layer in Background.Where(l=>l.index != layerIndex))
                newList.Add(layer);
            Background = newList;
        }

        /// <summary>
        /// removes a whole foreground layer
        /// </summary>
        /// <param name="layerIndex">index of layer</param>
        public void RemoveForegroundLayer(int layerIndex)
        {
            // This works like RemoveBackgroundLayer. Every match is removed and the field gets a
            // new list.
            var newList = new List<Layer>(Foreground.Count);
            foreach (Layer layer in Foreground.Where(l=>l.index != layerIndex))
                newList.Add(layer);
            Foreground = newList;
        }

        /// <summary>
        /// removes all backgrounds and foregrounds
        /// </summary>
        public void Clear()
        {
            // Unlike the remove methods, this empties the existing lists in place, so every holder
            // of these lists sees them empty.
            Background.Clear();
            Foreground.Clear();
        }
    }

    public class Image
    {
        public Vector2 Position;
        public Point Size;
        public Image(Vector2 position, Point size)
        {
            this.Position = position;
            this.Size = size;
        }
        public Image(float posX, float posY, int sizeX, int sizeY) : this(new Vector2(posX, posY), new Point(sizeX, sizeY)) { }
    }


    public class Layer
    {
        public Image[,] backgrounds;
        public Vector2 speed;
        public int index;
        public Point size;
        /// <summary>
        /// The array is stored by reference, so later changes to its cells are visible to Update.
        /// </summary>
        public Layer(Image[,] backgrounds, Vector2 speed, int index)
        {
            this.backgrounds = backgrounds;
            this.speed = speed;
            this.index = index;
            // The layer width is the sum of the widths in row 0, and the height is the sum of the
            // heights in column 0. Tiles of 256x128 in a 3x2 grid give a size of (768, 256). The
            // array needs at least one row and column with non-null cells there.
            for (int x = 0; x < backgrounds.GetLength(0); x++)
                size.X += backgrounds[x, 0].Size.X;
            // The vertical wrapping in UpdateLayers relies on this total height.
            for (int y = 0; y < backgrounds.GetLength(1); y++)
                size.Y += backgrounds[0, y].Size.Y;
        }
    }
}
