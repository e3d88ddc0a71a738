// Stand-in for NModbus4's Modbus.Message (the library is not served here): a request as the slave
// received it.
namespace Modbus.Message
{
    public interface IModbusMessage
    {
        /// <summary>
        /// Slave address, function code and data, without the CRC.
        /// </summary>
        byte[] MessageFrame { get; }
    }

    internal sealed class ModbusRequestMessage : IModbusMessage
    {
        public ModbusRequestMessage(byte[] messageFrame)
        {
            MessageFrame = messageFrame;
        }

        public byte[] MessageFrame { get; }
    }
}
