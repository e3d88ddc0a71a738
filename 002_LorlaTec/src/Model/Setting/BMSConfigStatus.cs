/*
 * Read and write outcome states for BMS configuration, starting from Nomal, 0.
 */
namespace LorlaTec.Model.Setting
{
    public enum BMSConfigStatus
    {
        Nomal,
        ReadSuccess,
        ReadError,
        WriteSuccess,
        WriteError,
        HasUpdate
    }

}
