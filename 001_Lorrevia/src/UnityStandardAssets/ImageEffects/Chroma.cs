/*
 * Full-screen image effect that blits the camera image through a material built lazily from the
 * serialized hidden shader. The material is flagged to stay out of the hierarchy and unsaved.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    [ExecuteInEditMode]
    public class Chroma : MonoBehaviour
    {
        [SerializeField, HideInInspector]
        private Shader _shader;

        private Material _material;

        private void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (_material == null)
            {
                _material = new Material(_shader);
                _material.hideFlags = HideFlags.HideAndDontSave;
            }

            Graphics.Blit(source, destination, _material);
        }
    }
}
