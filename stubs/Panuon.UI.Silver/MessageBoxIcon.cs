// Stand-in for Panuon.UI.Silver's MessageBoxIcon (the library is not served here): the icon names
// LorlaTec passes to Notice.Show and MessageBoxXConfigurations.
namespace Panuon.UI.Silver
{
    /// <summary>
    /// The icon shown beside the text of a toast or a dialog.
    /// </summary>
    public enum MessageBoxIcon
    {
        None,
        Info,
        Question,
        Warning,
        Error,
        Success,
        Bookmark
    }

    internal static class MessageBoxIconGlyph
    {
        /// <summary>
        /// The symbol and colour drawn for an icon; None draws nothing.
        /// </summary>
        public static System.Windows.Controls.TextBlock Create(MessageBoxIcon icon)
        {
            string glyph;
            string color;
            switch (icon)
            {
                case MessageBoxIcon.Info: glyph = "i"; color = "#2D8CF0"; break;
                case MessageBoxIcon.Question: glyph = "?"; color = "#2D8CF0"; break;
                case MessageBoxIcon.Warning: glyph = "!"; color = "#F1A325"; break;
                case MessageBoxIcon.Error: glyph = "\u2716"; color = "#E04040"; break;
                case MessageBoxIcon.Success: glyph = "\u2714"; color = "#19BE6B"; break;
                case MessageBoxIcon.Bookmark: glyph = "\u25C6"; color = "#9B59B6"; break;
                default: return null;
            }
            return new System.Windows.Controls.TextBlock
            {
                Text = glyph,
                FontSize = 22,
                FontWeight = System.Windows.FontWeights.Bold,
                Foreground = color.ToColor().ToBrush(),
                Margin = new System.Windows.Thickness(0, 0, 12, 0),
                VerticalAlignment = System.Windows.VerticalAlignment.Center
            };
        }
    }
}
