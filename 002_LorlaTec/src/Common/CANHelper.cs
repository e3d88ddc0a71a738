using LorlaTec.Enums;
using System.Runtime.InteropServices;

namespace LorlaTec.Common
{
    /// <summary>
    /// Calls into the CAN adapter's driver (Windows only). The code names no driver file; these are the
    /// VCI entry points of ControlCAN.dll, whose arguments match InitConfig and CAN_OBJ. A missing driver
    /// throws DllNotFoundException, which ECAN.Open turns into StatusErr.
    /// </summary>
    public static class CANHelper
    {
        private const string Driver = "ControlCAN.dll";

        [DllImport(Driver, EntryPoint = "VCI_OpenDevice")]
        public static extern ECANStatus OpenDevice(int deviceType, int deviceIndex, int reserved);

        [DllImport(Driver, EntryPoint = "VCI_CloseDevice")]
        public static extern ECANStatus CloseDevice(int deviceType, int deviceIndex);

        [DllImport(Driver, EntryPoint = "VCI_InitCAN")]
        public static extern ECANStatus InitCAN(int deviceType, int deviceIndex, uint canIndex, ref InitConfig initConfig);

        [DllImport(Driver, EntryPoint = "VCI_StartCAN")]
        public static extern ECANStatus StartCAN(int deviceType, int deviceIndex, uint canIndex);

        /// <summary>
        /// Returns the number of frames read, so a one-frame read that got its frame returns StatusOk.
        /// </summary>
        [DllImport(Driver, EntryPoint = "VCI_Receive")]
        public static extern ECANStatus Receive(int deviceType, int deviceIndex, uint canIndex, out CAN_OBJ receive, int length, int waitTime);
    }
}
