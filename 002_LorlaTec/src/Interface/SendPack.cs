/*
 * Mutable container for an outgoing packet: a command byte, two command byte arrays and a polling
 * flag that defaults to false.
 */
using LorlaTec.Interface.PACKData;
using Autofac;
using LorlaTec.Enums;
using LorlaTec.Model;
using System.Windows;
using System.Reflection.Emit;


namespace LorlaTec.Interface
{
    public class SendPack
    {
        public byte Cmd;
        public byte[] Command;
        public byte[] PackCommand;
        public bool IsPolling = false;
        public SendPack(byte cmd, byte[] command, byte[] packCommand)
        {
            
            this.Cmd = cmd;
            this.Command = command;
            this.PackCommand = packCommand;
        }

        /// <summary>
        /// The parameterless form leaves Cmd at zero and both arrays null.
        /// </summary>
        public SendPack()
        {
          
        }
    }
}
