/*
 * Payload pairing a link index with a checked flag, both set by the constructor; BMSFormConfig2
 * sends one under the "CheckLink" token.
 */
namespace LorlaTec.Model.Setting
{
    public class CheckLinkPack
    {
        private int link = -1;
        public int Link { get => link; set => link = value; }
        private bool check;

        public bool Check { get => check; set => check = value; }

        public CheckLinkPack(int link, bool check)
        {
            this.Link = link;
            this.Check = check;
        }
    }
}
