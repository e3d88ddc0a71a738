/*
 * Plain holder for an executable path and a parent folder name, both freely settable.
 */
namespace LorlaTec.Model
{
    public class ExeButtonInfo
    {
        public string ParentFolderName { get; set; }

        public string ExePath { get; set; }
    }
}
