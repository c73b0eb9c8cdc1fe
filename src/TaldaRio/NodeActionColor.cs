/*
 * Fades a GameObject's color from the color it has when its properties are fetched to a fixed end
 * color. Each step blends the four channels separately and writes the result to every supported
 * color component found on the object. Reading and writing check the component kinds in different
 * orders.
 */
using UnityEngine;
using TaldaRio.Extensions;

namespace TaldaRio {
	public class NodeActionColor : NodeAction {
		private float startR;
		private float startG;
		private float startB;
		private float startA;
		private Color initialColor;
		private Color end;

		/// <summary>
		/// Arguments by position are 0 duration (default 0), 1 end color (default black) and 2
		/// interpolator. The base Init receives only the duration and the interpolator, so the
		/// color is read here.
		/// </summary>
		public override void Init(params object[] args) {
			base.Init(args.GetOrDefault(0, 0f), args.GetOrDefault<Interpolator>(2,null));
			end = args.GetOrDefault(1, Color.black);
		}

		/// <summary>
		/// Captures the start color and splits it into channels, so each channel can be
		/// interpolated on its own.
		/// </summary>
		protected override void FetchNodeProperties() {
			base.FetchNodeProperties();
			initialColor = GetGameObjectColor();
			startR = initialColor.r;
			startG = initialColor.g;
			startB = initialColor.b;
			startA = initialColor.a;
		}

		protected override void PerformActionLogic() {
			// The interpolator runs each channel from its start value toward the end value;
			// at Percent 1 it reaches end.r.
			var r = Interpolator.Eval(startR, end.r, Percent);
			var g = Interpolator.Eval(startG, end.g, Percent);
			var b = Interpolator.Eval(startB, end.b, Percent);
			var a = Interpolator.Eval(startA, end.a, Percent);
			var result = new Color(r, g, b, a);
			SetGameObjectColor(result);
		}

		/// <summary>
		/// Writes to each of the four component kinds that is present, not just the first one. An
		/// object with both a sprite and a text mesh changes both.
		/// </summary>
		void SetGameObjectColor(Color color) {
			var sprite = this.GameObject.GetComponent<tk2dBaseSprite>();
			if(sprite != null) {
				sprite.color = color;
			}

			var spriteRenderer = this.GameObject.GetComponent<SpriteRenderer>();
			if(spriteRenderer != null) {
				spriteRenderer.color = color;
			}

			var label = this.GameObject.GetComponent<Label>();
			if(label != null) {
				label.color = color;
			}

			var tk2dLabel = this.GameObject.GetComponent<tk2dTextMesh>();
			if(tk2dLabel != null) {
				tk2dLabel.color = color;
			}
		}

		/// <summary>
		/// Reads from the first component found, in the order Label, tk2d sprite, tk2d text mesh,
		/// SpriteRenderer. With none of them present, the start color is white.
		/// </summary>
		Color GetGameObjectColor() {
			var label = this.GameObject.GetComponent<Label>();
			if(label != null) {
				return label.color;
			}

			var tk2dSprite = this.GameObject.GetComponent<tk2dBaseSprite>();
			if(tk2dSprite != null) {
				return tk2dSprite.color;
			}

			var tk2dText = this.GameObject.GetComponent<tk2dTextMesh>();
			if(tk2dText != null) {
				return tk2dText.color;
			}

			var spriteRenderer = this.GameObject.GetComponent<SpriteRenderer>();
			if(spriteRenderer != null) {
				return spriteRenderer.color;
			}

			return Color.white;
		}

		public static NodeActionColor Create(float duration, Color color, Interpolator interpolator = null) {
			return NodeActionFactory.BuildNodeAction<NodeActionColor>(duration, color, interpolator);
		}
	}
}
