// Stand-in for the Unity engine (UnityEngine.SpriteMask): keeps the mask settings; masks nothing.
namespace UnityEngine
{
    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
        public float alphaCutoff { get; set; }
        public bool isCustomRangeActive { get; set; }
        public int frontSortingOrder { get; set; }
        public int frontSortingLayerID { get; set; }
        public int backSortingOrder { get; set; }
        public int backSortingLayerID { get; set; }
        public SpriteSortPoint spriteSortPoint { get; set; }

        /// <summary>
        /// alphaCutoff and the sorting ranges play no part here; the bounds come from the sprite
        /// alone.
        /// </summary>
        internal override Bounds GetLocalBounds() { return sprite == null ? new Bounds() : sprite.bounds; }
    }
}
