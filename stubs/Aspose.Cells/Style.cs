// Stand-in for Aspose.Cells' Style, Font and TextAlignmentType (Aspose.Cells needs a paid licence
// and is not used): the cell look Model/BMS.cs sets, applied by Cell.SetStyle.
using System.Drawing;

namespace Aspose.Cells
{
    public enum TextAlignmentType
    {
        General,
        Center
    }

    public class Font
    {
        /// <summary>
        /// Size in points.
        /// </summary>
        public double Size { get; set; } = 11;
    }

    public class Style
    {
        public TextAlignmentType HorizontalAlignment { get; set; } = TextAlignmentType.General;

        public Font Font { get; } = new Font();

        /// <summary>
        /// Solid fill of the cell; Color.Empty leaves the cell unfilled.
        /// </summary>
        public Color BackgroundColor { get; set; } = Color.Empty;
    }
}
