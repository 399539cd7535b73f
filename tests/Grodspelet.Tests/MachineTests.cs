/*
 * Tests the message passer, the parallax layers and the shader pass directly on those machines'
 * classes. The message tests subscribe small helper receivers under ids 5001 and 5002 and send
 * with no game built. The parallax tests fill a ParallaxManager with hand-made Image grids. Only
 * the shader test builds a GameHarness, to get a real GraphicsDevice, and reads the render target
 * back on the game thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BasicParts;
using MessageMachine;
using Microsoft.Xna.Framework.Graphics;
using ParallaxMachine;
using Xunit;

namespace Grodspelet.Tests
{
    public class MachineTests
    {
        /// <summary>
        /// Counts deliveries and, if given a receiver, subscribes it to the very type being
        /// delivered, while the send is still running.
        /// </summary>
        class Joiner : ISubscriber
        {
            public int Got;
            readonly ISubscriber late;
            public Joiner(ISubscriber late) { this.late = late; }
            public void Receive(Message msg)
            {
                Got++;
                if (late != null)
                    MessagePasser.Subscribe(msg.msgType, late);
            }
        }

        /// <summary>
        /// A generic subscriber gets only a type argument and the id; Got lists each T in arrival
        /// order.
        /// </summary>
        class Listener : IGenSubscriber
        {
            public readonly List<Type> Got = new List<Type>();
            public void Receive<T>(int type) { Got.Add(typeof(T)); }
        }

        [Fact]
        public void AReceiverSubscribedDuringASendGetsThatMessageToo()
        {
            var late = new Joiner(null);
            // 5001 and 5002 lie above every id the enums use, and no harness is built, so nothing
            // else listens. These subscriptions stay until a GameHarness constructor clears them.
            MessagePasser.Subscribe(5001, new Joiner(late));
            MessagePasser.Send(new Message(5001));
            // A count of 1 means the send reached a receiver added while it was delivering; 0
            // would mean the receiver list was fixed when the send began.
            Assert.Equal(1, late.Got);
        }

        [Fact]
        public void GenericListenersCanSubscribeAndGetSendOfT()
        {
            var listener = new Listener();
            MessagePasser.Subscribe(5002, listener);
            MessagePasser.Send<string>(5002);
            // Single demands exactly one call, carrying string as T.
            Assert.Equal(typeof(string), listener.Got.Single());
        }

        [Fact]
        public void AddBackgroundAndAddForegroundFillTheLayersLastColumn()
        {
            var parallax = new ParallaxManager();
            // { { a }, { b } } is a 2 by 1 array, with a at [0, 0] and b at [1, 0], so [1, 0] is
            // the entry both adds must replace.
            parallax.AddBackgroundLayer(new Image[,] { { new Image(0, 0, 10, 10) }, { new Image(10, 0, 10, 10) } }, Vector2.Zero, 1);
            parallax.AddForegroundLayer(new Image[,] { { new Image(0, 0, 10, 10) }, { new Image(10, 0, 10, 10) } }, Vector2.Zero, 10000);
            // Each new image sits at x 10, like b, but is twice as wide.
            var back = new Image(10, 0, 20, 10);
            var front = new Image(10, 0, 20, 10);
            Assert.True(parallax.AddBackground(back, 1, 0));
            Assert.True(parallax.AddForeground(front, parallax.Foreground[0], 0));
            Assert.Same(back, parallax.Background[0].backgrounds[1, 0]);
            Assert.Same(front, parallax.Foreground[0].backgrounds[1, 0]);
        }

        [Fact]
        public void AnObjectOnALayerMovesWithTheLayersTiles()
        {
            var parallax = new ParallaxManager();
            var tile = new Image(0, 0, 10, 100);
            // The tile and the object both start at the origin, so after the same camera move of
            // (0, 10) their Y values must agree.
            parallax.AddBackgroundLayer(new Image[,] { { tile } }, new Vector2(0.5f, 0.5f), 1);
            parallax.Update(new Vector2(0, 10));
            float x = 0, y = 0;
            parallax.UpdateObject(ref x, ref y, parallax.Background[0], new Vector2(0, 10));
            Assert.Equal(tile.Position.Y, y);
        }

        [Fact]
        public void DrawEffectsPassesTheSceneOnUntintedWhateverTheClearColor()
        {
            var h = new GameHarness();
            // One entry for each pixel of the 4 by 4 target.
            var pixels = new Microsoft.Xna.Framework.Color[16];
            h.Run(() =>
            {
                var device = h.Game.GraphicsDevice;
                var shaders = new ShaderMachine.ShaderManager(device);
                var target = new RenderTarget2D(device, 4, 4);
                var white = new Texture2D(device, 1, 1);
                white.SetData(new[] { Microsoft.Xna.Framework.Color.White });
                var batch = new SpriteBatch(device);
                shaders.DrawPreparation(Microsoft.Xna.Framework.Color.CornflowerBlue, target);
                batch.Begin();
                batch.Draw(white, new Microsoft.Xna.Framework.Rectangle(0, 0, 4, 4), Microsoft.Xna.Framework.Color.White);
                batch.End();
                // The clear color is passed again here. The white scene that covers the whole
                // target must come back white in all 16 pixels, neither tinted nor mixed with
                // CornflowerBlue.
                shaders.DrawEffects(batch, BlendState.AlphaBlend, Microsoft.Xna.Framework.Color.CornflowerBlue);
                device.SetRenderTarget(null);
                target.GetData(pixels);
            });
            Assert.All(pixels, c => Assert.Equal(Microsoft.Xna.Framework.Color.White, c));
        }
    }
}
