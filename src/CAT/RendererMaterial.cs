/*
 * Pairs a renderer with the texture offset and scale its material had when this object was
 * constructed.
 */
using UnityEngine;

namespace EldeVia.CAT
{
    public class RendererMaterial
    {
        public Renderer rend;
        public Vector2 originalTiling;
        public Vector2 originalScale;

        public RendererMaterial(Renderer r)
        {
            rend = r;
            originalTiling = rend.material.mainTextureOffset;
            originalScale = rend.material.mainTextureScale;
        }
    }
}
