// Stand-in for the Unity engine (UnityEngine.Graphics): drawing calls that draw nothing.
namespace UnityEngine
{
    public static class Graphics
    {
        public static RenderTexture activeColorBuffer { get { return RenderTexture.active; } }

        /// <summary>
        /// The Blit overloads have empty bodies, so dest keeps its pixels; Unity renders source
        /// into dest, through the material when one is given.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, Material mat, int pass) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset) { }

        /// <summary>Copies pixels when both are readable textures; otherwise nothing is drawn.</summary>
        public static void CopyTexture(Texture src, Texture dst)
        {
            var s = src as Texture2D;
            var d = dst as Texture2D;
            if (s != null && d != null && s.width == d.width && s.height == d.height) d.SetPixels32(s.GetPixels32());
        }

        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
    }
}
