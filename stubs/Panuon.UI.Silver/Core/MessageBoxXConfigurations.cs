// Stand-in for Panuon.UI.Silver.Core's MessageBoxXConfigurations (the library is not served here):
// the icon, button colour and button texts LorlaTec hands to MessageBoxX.Show.
using System.Windows.Media;

namespace Panuon.UI.Silver.Core
{
    public class MessageBoxXConfigurations
    {
        public MessageBoxIcon MessageBoxIcon { get; set; } = MessageBoxIcon.None;

        /// <summary>
        /// Background of the dialog's buttons; null keeps the system look.
        /// </summary>
        public Brush ButtonBrush { get; set; }

        /// <summary>
        /// Text of the Yes button; null shows "Yes".
        /// </summary>
        public string YesButton { get; set; }

        /// <summary>
        /// Text of the No button; null shows "No".
        /// </summary>
        public string NoButton { get; set; }
    }
}
