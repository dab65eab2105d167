/*
 * Binds an enum property to radio buttons: Convert is true when the bound value equals the
 * parameter, read through ToEnum, and ConvertBack turns a checked button back into that value.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Talrodex.Core
{
    /// <summary>
    /// 枚举值到单选框的值转换器：参数为T的值或名称
    /// </summary>
    public class EnumToBoolConverter<T> : IValueConverter where T : struct, Enum
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is T val && ToEnum(parameter) is T expected && val.Equals(expected);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // An unchecked button or an unparsable parameter gives Binding.DoNothing, so the
            // source keeps its value.
            return value is true && ToEnum(parameter) is T expected ? expected : Binding.DoNothing;
        }

        private static T? ToEnum(object parameter)
        {
            if (parameter is T t)
                return t;
            return Enum.TryParse(parameter?.ToString(), out T parsed) ? parsed : (T?)null;
        }
    }
}
