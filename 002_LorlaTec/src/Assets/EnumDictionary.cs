/*
 * Builds lookup tables that pair each value of two enums with display text, taken from the value's
 * Description attribute or, when it has none, its name. Each property read builds a new dictionary
 * by walking Enum.GetValues and calling GetEnumDescription on every value.
 */
using LorlaTec.Abstract;
using LorlaTec.Enums;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LorlaTec.Assets
{
    public class EnumDictionary
    {
        public Dictionary<CommunicationLinkType, string> CommunicationTypes
        {
            get
            {
                var dic = new Dictionary<CommunicationLinkType, string>();
                foreach (CommunicationLinkType item in Enum.GetValues(typeof(CommunicationLinkType)))
                {
                    // Add throws if two enum names share one underlying value, since GetValues
                    // returns that value twice.
                    dic.Add(item, GetEnumDescription(item));
                }
                return dic;
            }
        }

        public Dictionary<ThemeEnum, string> Themes
        {
            get
            {
                var dic = new Dictionary<ThemeEnum, string>();
                foreach (ThemeEnum item in Enum.GetValues(typeof(ThemeEnum)))
                {
                    dic.Add(item, GetEnumDescription(item));
                }
                return dic;
            }
        }

        public static string GetEnumDescription(Enum enumValue)
        {
            string value = enumValue.ToString();
            // The field is found by the value's name, so the value must match one declared enum
            // member.
            object[] objs = enumValue.GetType().GetField(value).GetCustomAttributes(typeof(DescriptionAttribute), false);    //获取描述属性
            if (objs == null || objs.Length == 0)    //当描述属性没有时，直接返回名称
                return value;
            var descriptionAttribute = (DescriptionAttribute)objs[0];
            return descriptionAttribute.Description;
        }
    }
}
