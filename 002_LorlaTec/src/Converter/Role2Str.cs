/*
 * WPF one-way value converter that turns a role enum value into a localized display name looked up
 * through the resource manager.
 */
using LorlaTec.Enums;
using LorlaTec.Model;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LorlaTec.Converter
{
    public class Role2Str : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null binding value shows the same label as RoleEnum.User rather than an empty
            // string.
            if (value == null)
            {
                return ResourceManager.Current.GetStringResourceByKey("User");
            }
            // A value that is not a RoleEnum, or an enum member other than the three handled
            // cases, falls through and yields an empty string.
            var result = string.Empty;
            if (value is RoleEnum)
            {
                switch ((RoleEnum)value)
                {
                    case RoleEnum.User:
                        result = ResourceManager.Current.GetStringResourceByKey("User");
                        break;

                    case RoleEnum.Operator:
                        result = ResourceManager.Current.GetStringResourceByKey("Operator");
                        break;

                    case RoleEnum.Administrator:
                        result = ResourceManager.Current.GetStringResourceByKey("Administrator");
                        break;
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back throws, so this converter only suits one-way bindings.
            throw new NotImplementedException();
        }
    }
}
