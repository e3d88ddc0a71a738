/*
 * Mutable container describing a received packet, with a command byte, command bytes, header
 * bytes, length values, payload bytes and a polling flag.
 */
using LorlaTec.Interface.PACKData;
using System;
using Autofac;
using LorlaTec.Enums;
using LorlaTec.Model;
using System.Windows;
using System.Reflection.Emit;
using System.Windows.Controls;

namespace LorlaTec.Interface
{
    public class RecivePack
    {
        public RecivePack() { }

        /// <summary>
        /// Only cmd and PACKCOMMAND are set; every other property keeps its default of zero, null
        /// or false.
        /// </summary>
        public RecivePack(byte cmd, byte[] pACKCOMMAND)
        {
            this.cmd = cmd;
            this.PACKCOMMAND = pACKCOMMAND;
        }

        public byte[] PACKCOMMAND { get; set; }
        public byte adr { get; set; }
        public byte cmd { get; set; }
        public byte num { get; set; }
        public UInt16 len { get; set; }

        
        public int InfoLen { get; set; }

        public byte[] Bytes { get; set; }
        public bool IsPolling { get; set; }
    }
}
