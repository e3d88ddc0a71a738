/*
 * Nests five enumerations in one class; each lists None first, so an unset field of any of them
 * reads as None.
 */
namespace BMS_Upgrade
{
    public class EnumObjs
    {
        public enum UpdateType
        {
            None, M, G, P, R, K, HAS, T
        }

        public enum RequestType
        {
            None, G_askMain, G_askMain_success
        }

        public enum RequestStatus
        {
            /// <summary>
            /// Values count up from zero in order, so Requesting is 1 and Error is 3 when cast to
            /// int.
            /// </summary>
            None, Requesting, Success, Error
        }

        public enum UserType
        {
            None, Custom, Superadmin
        }

        public enum RuningType
        {
            None, Exit, Runing, Success
        }
    }
}
