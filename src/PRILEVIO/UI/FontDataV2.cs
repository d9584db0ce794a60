using System;
using UnityEngine;

namespace PRILEVIO.UI
{
    /// <summary>
    /// The layout settings of a TextV2, kept as one serialized block.
    /// </summary>
    [Serializable]
    public class FontDataV2
    {
        public TextAnchor alignment;
        public bool alignByGeometry;
        public bool bestFit;
        public FontStyle fontStyle;
        public HorizontalWrapModeV2 horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public float lineSpacing;
        public bool richText;

        /// <summary>
        /// A fresh block with the defaults of a new text: upper left, wrapped, single spacing, rich text.
        /// </summary>
        public static FontDataV2 defaultFontData
        {
            get
            {
                return new FontDataV2
                {
                    alignment = TextAnchor.UpperLeft,
                    alignByGeometry = false,
                    bestFit = false,
                    fontStyle = FontStyle.Normal,
                    horizontalOverflow = HorizontalWrapModeV2.Wrap,
                    verticalOverflow = VerticalWrapMode.Truncate,
                    lineSpacing = 1f,
                    richText = true
                };
            }
        }
    }
}
