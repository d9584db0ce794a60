using System;

namespace UI.Blockers
{
    /// <summary>
    /// Something that blocks the UI while a purchase runs; the player may remove it by hand.
    /// </summary>
    public interface IBlocker
    {
        /// <summary>
        /// Raised only when the player removes the block, not when it is lifted in code.
        /// </summary>
        event Action BlockRemovedManually;

        bool IsBlocked { get; set; }
    }
}
