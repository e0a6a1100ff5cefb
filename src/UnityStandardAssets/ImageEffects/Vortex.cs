/*
 * Camera image effect that hands its angle, center and radius to ImageEffects.RenderDistortion
 * with the base material on each render; the code matches Twirl except for the default radius.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	[ExecuteInEditMode]
	[AddComponentMenu("Image Effects/Displacement/Vortex")]
	public class Vortex : ImageEffectBase {
		public Vector2 radius = new Vector2(0.4f, 0.4f);
		public float angle = 50.0f;
		public Vector2 center = new Vector2(0.5f, 0.5f);

		// Called by camera to apply image effect
		void OnRenderImage (RenderTexture source, RenderTexture destination) {
			ImageEffects.RenderDistortion(material, source, destination, angle, center, radius);
		}
	}
}
