/*
 * Post-processes a frame. The caller's scene is drawn into an offscreen target the size of the
 * back buffer, then redrawn through each active effect's passes onto a target the caller supplies.
 * Effects are kept in insertion order and looked up by name, with the first match winning. Calls
 * go in a fixed order: DrawPreparation, then the caller's own scene drawing, then DrawEffects or
 * DrawEffect, because only DrawPreparation records where the final image goes.
 */
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace ShaderMachine {
	public class ShaderManager {

		GraphicsDevice graphicsDevice;

		List<Shader> effects;

		/// <summary>
		/// finalRenderTarget is assigned only in DrawPreparation and stays null before it; in
		/// MonoGame, setting a null render target draws to the back buffer.
		/// </summary>
		RenderTarget2D finalRenderTarget, unshadedRenderTarget;

		bool doneAnyShading;

		public ShaderManager(GraphicsDevice graphicsDevice) {
			this.graphicsDevice = graphicsDevice;
			// The offscreen target is created once here, so it keeps the back buffer size the
			// device had at construction.
			unshadedRenderTarget = CloneRenderTarget (graphicsDevice);
			effects = new List<Shader> ();
		}

		public Shader AddShader(Effect effect, string name, string currentTechName, bool active) {
			// The technique is looked up by name once here and reassigned as CurrentTechnique
			// before each draw, so several shaders may share one Effect and still use different
			// techniques.
			Shader newEffect = new Shader (effect, name, effect.Techniques [currentTechName], active);
			effects.Add (newEffect);
			return newEffect;
		}

		public void SetShaderValue(string effectName, string parameterName, int value) {
			Shader shader = effects.FirstOrDefault (f => f.name == effectName);
			if (shader != null) {
				shader.effect.Parameters [parameterName].SetValue (value);
			}
		}

		public void SetShaderValue(string effectName, string parameterName, float value) {
			Shader shader = effects.FirstOrDefault (f => f.name == effectName);
			if (shader != null) {
				shader.effect.Parameters [parameterName].SetValue (value);
			}
		}

		public void SetShaderValue(string effectName, string parameterName, bool value) {
			Shader shader = effects.FirstOrDefault (f => f.name == effectName);
			if (shader != null) {
				shader.effect.Parameters [parameterName].SetValue (value);
			}
		}

		public float GetShaderValue(string effectName, string parameterName) {
			Shader shader = effects.FirstOrDefault (f => f.name == effectName);
			return shader.effect.Parameters [parameterName].GetValueSingle ();
		}

		public void IncShaderValue(string effectName, string parameterName, float value) {
			Shader shader = effects.FirstOrDefault (f => f.name == effectName);
			if (shader != null) {
				// This reads, adds and writes back; for example, a stored 0.5 with a value of 0.25
				// becomes 0.75.
				shader.effect.Parameters [parameterName].SetValue (shader.effect.Parameters [parameterName].GetValueSingle () + value);
			}
		}

		public void IncShaderValue(string effectName, string parameterName, int value) {
			Shader shader = effects.FirstOrDefault (f => f.name == effectName);
			if (shader != null) {
				shader.effect.Parameters [parameterName].SetValue (shader.effect.Parameters [parameterName].GetValueInt32 () + value);
			}
		}

		public Shader GetShader(string effectName) {
			return effects.FirstOrDefault (f => f.name == effectName);
		}

		public bool IsActive(string effectName) {
			return effects.Any (f => f.name == effectName && f.active);
		}

		public void ToggleShader(string effectName, bool active) {
			// Unlike the lookups, this changes every shader with a matching name, while the others
			// reassign their own value unchanged.
			effects.ForEach (f => f.active = f.name == effectName ? active : f.active);
		}

		public void ToggleShader(string effectName) {
			effects.ForEach (f => f.active = f.name == effectName ? !f.active : f.active);
		}

		public void DrawPreparation(Color clearColor, RenderTarget2D renderTarget) {
			finalRenderTarget = renderTarget;
			graphicsDevice.SetRenderTarget (unshadedRenderTarget);
			graphicsDevice.Clear (clearColor);
		}

		public void DrawEffects(SpriteBatch spriteBatch, BlendState blendState, Color clearColor) {
			doneAnyShading = false;
			graphicsDevice.SetRenderTarget (finalRenderTarget);
			graphicsDevice.Clear (clearColor);
			// Immediate mode sends each Draw at once, so the pass applied just before it is still
			// in effect when the sprite is drawn.
			spriteBatch.Begin (SpriteSortMode.Immediate, blendState);
			foreach (Shader shader in effects.Where(e => e.active)) {
				// Loop through each active effect we need to apply
				shader.effect.CurrentTechnique = shader.tech;
				foreach (EffectPass pass in shader.effect.CurrentTechnique.Passes) {
					pass.Apply ();
					// Every pass draws the same unshaded image, so passes do not chain. Their
					// outputs stack on the final target, combined by blendState; two active
					// one-pass shaders give two blended draws.
					spriteBatch.Draw (unshadedRenderTarget, Vector2.Zero, Color.White);
					doneAnyShading = true;
				}
			}
			// With no active shader, or no passes, the scene is copied unshaded so the frame is
			// not left as only the clear color.
			if (!doneAnyShading) {
				spriteBatch.Draw (unshadedRenderTarget, Vector2.Zero, Color.White);
			}
			spriteBatch.End();
		}

		public void DrawEffect(SpriteBatch spriteBatch, Shader shader, BlendState blendState, Color clearColor) {
			doneAnyShading = false;
			graphicsDevice.SetRenderTarget (finalRenderTarget);
			graphicsDevice.Clear (clearColor);
			spriteBatch.Begin (SpriteSortMode.Immediate, blendState);
			shader.effect.CurrentTechnique = shader.tech;
			foreach (EffectPass pass in shader.effect.CurrentTechnique.Passes) {
				pass.Apply ();
				spriteBatch.Draw (unshadedRenderTarget, Vector2.Zero, Color.White);
				doneAnyShading = true;
			}
			if (!doneAnyShading) {
				spriteBatch.Draw (unshadedRenderTarget, Vector2.Zero, Color.White);
			}
			spriteBatch.End();
		}

		public void DrawEffect(SpriteBatch spriteBatch, string shaderName, BlendState blendState, Color clearColor) {
			// The first shader registered under this name is drawn, whether or not it is active.
			DrawEffect (spriteBatch, effects.FirstOrDefault (e => e.name == shaderName), blendState, clearColor);
		}

		/// <summary>
		/// Releases the offscreen target; the manager draws nothing after this.
		/// </summary>
		public void Dispose() {
			unshadedRenderTarget.Dispose ();
		}

		RenderTarget2D CloneRenderTarget(GraphicsDevice device) {
			// This matches the back buffer size and the display format and has no mipmaps; the
			// 24-bit depth with 8-bit stencil lets depth-tested scene drawing work offscreen.
			return new RenderTarget2D (device, device.PresentationParameters.BackBufferWidth, device.PresentationParameters.BackBufferHeight, false, device.DisplayMode.Format, DepthFormat.Depth24Stencil8);
		}

	}

	/// <summary>
	/// A Shader pairs an Effect with the technique chosen for it, a lookup name and an on/off flag;
	/// its fields are internal, so only this assembly reads or changes them.
	/// </summary>
	public class Shader {
		internal Effect effect;
		internal bool active;
		internal string name;
		internal EffectTechnique tech;
		internal Shader(Effect effect, string name, EffectTechnique tech, bool active) {
			this.effect = effect;
			this.name = name;
			this.tech = tech;
			this.active = active;
		}
	}
}
