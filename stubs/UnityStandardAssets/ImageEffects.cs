// Stand-in for the Standard Assets image-effect bases (ImageEffectBase, Blur, ImageEffects): they hold their
// settings; nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;
        Material m_Material;

        // A material for the shader, made on first use.
        protected Material material
        {
            get
            {
                if (m_Material == null)
                    m_Material = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
                return m_Material;
            }
        }
    }

    public class Blur : MonoBehaviour
    {
        public int iterations = 3;
        public float blurSpread = 0.6f;
    }

    public class ImageEffects
    {
        public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius) { }
    }
}
