// Stand-in for Panuon.UI.Silver's colour helpers (the library is not served here):
// "#F1C825".ToColor().ToBrush() as LorlaTec writes it.
using System.Windows.Media;

namespace Panuon.UI.Silver
{
    public static class ColorExtension
    {
        /// <summary>
        /// Parses a colour string such as "#F1C825", "#80F1C825" or "Red".
        /// </summary>
        public static Color ToColor(this string color)
        {
            return (Color)ColorConverter.ConvertFromString(color);
        }

        /// <summary>
        /// A frozen solid brush of the colour.
        /// </summary>
        public static SolidColorBrush ToBrush(this Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}
