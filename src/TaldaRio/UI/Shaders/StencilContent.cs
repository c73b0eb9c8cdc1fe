/*
 * A stencil variant that marks its shader dirty each time the tk2d sprite on the same object
 * changes; it subscribes in Awake and unsubscribes on destroy.
 */
namespace TaldaRio.UI.Shaders
{
    public class StencilContent : StencilShader
    {
        public bool OutlineIsTransparent = false;
        public bool HideContent = false;

        private tk2dBaseSprite sprite;

        protected override void Awake()
        {
            base.Awake();
            sprite = GetComponent<tk2dBaseSprite>();
            if (sprite != null)
            {
                sprite.OnSpriteChanged += RefreshCustomParams;
            }
        }

        protected void OnDestroy()
        {
            if (sprite != null)
            {
                sprite.OnSpriteChanged -= RefreshCustomParams;
            }
        }
    }
}
