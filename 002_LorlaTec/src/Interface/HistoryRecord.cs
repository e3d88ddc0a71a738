/*
 * Placeholder class with no data, only an empty default constructor.
 */
namespace LorlaTec.Interface
{
    public class HistoryRecord
    {
        public HistoryRecord()
        {
        }
    }
}
