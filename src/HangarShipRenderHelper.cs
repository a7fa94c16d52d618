/*
 * Renders the camera into a texture shown by the RawImage, sized to the screen width with the
 * image rect's aspect ratio: a 1080-pixel-wide screen and a 400 by 200 rect give a 1080 by 540
 * texture.
 */
using UnityEngine;
using UnityEngine.UI;

namespace aldetor
{
    public class HangarShipRenderHelper : MonoBehaviour
    {
        public Camera Camera;
        public RawImage Image;

        RenderTexture renderTexture;

        void Awake()
        {
            int w = Screen.width;
            Vector2 viewport = Image.rectTransform.rect.size;
            float ratio = Mathf.Abs(viewport.y) / Mathf.Abs(viewport.x);
            float h = w * ratio;
            this.renderTexture = new RenderTexture(w, (int)h, 16);
            this.Camera.targetTexture = this.renderTexture;
            this.Image.texture = this.renderTexture;
        }
    }
}
