// Stand-in for NModbus4's Modbus.Data (the library is not served here): the register memory a
// slave answers from. Only the holding registers the RTU slave reads (0x03) and writes (0x06).
namespace Modbus.Data
{
    public class DataStore
    {
        /// <summary>
        /// Holding registers 0 to 65535, indexed by the address carried in the request.
        /// </summary>
        public ushort[] HoldingRegisters { get; } = new ushort[65536];
    }

    public static class DataStoreFactory
    {
        /// <summary>
        /// A data store whose registers all start at 0.
        /// </summary>
        public static DataStore CreateDefaultDataStore()
        {
            return new DataStore();
        }
    }
}
