/*
 * Three unit kinds, String, Int and Other, numbered 0, 1 and 2 by order, so reordering changes
 * their values.
 */
using Newtonsoft.Json;
using LorlaTec.Abstract;
using LorlaTec.Enums;
using LorlaTec.Interface.PACKData;
using LorlaTec.Interface;
using System;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel.DataAnnotations;
using LorlaTec.Protocols;
using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using LorlaTec.Model.Setting;

namespace LorlaTec.Model
{
    public enum UnitTypEnum
    {
        String,
        Int,
        Other
    }
}
