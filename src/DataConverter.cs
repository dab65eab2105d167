/*
 * WPF value converters used one way only, since every ConvertBack throws. They map an image-type
 * enum to a radio-button checked state, negate a bool, test a value for equality with the binding
 * parameter and map a menu-type enum to a tab index.
 */
using EnumsNET;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Media3D;


namespace Talrodex.Core
{
    /// <summary>
    /// 2021年7月27日 修改
    /// MainWindow中影像类型单选框绑定关的值转换器
    /// </summary>
    public class OrthoImageTypeToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null || parameter == null) {
                return false;
            }
            try {
                var val = (OrthoImageType)value;
                // The parameter text is matched against the enum members' Description attributes,
                // ignoring case; an unknown description, or a value that is not a boxed
                // OrthoImageType, throws and is turned into false.
                return val == Enums.Parse<OrthoImageType>(parameter.ToString(), true, EnumFormat.Description);
            } catch {
                return false;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// 2021年7月20日 添加
    /// 值到值的反转
    /// </summary>
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Throws unless the target is exactly bool, so a bool? target fails too; a null or
            // non-bool value throws at the unboxing cast below.
            if (targetType != typeof(bool))
                throw new InvalidOperationException("The target must be a boolean");

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// 2021年7月25日 新增
    /// 当前MVVM类型值验证
    /// </summary> 
    public class CurrentTypeCheckConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // Compares by value, so boxed enums and numbers equal their parameter.
            return Equals(parameter, value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
    /// <summary>
    /// Maps the menu type to a zero-based index: PointInfo 0, LineInfo 1, PlaneInfo 2, FeatureInfo
    /// 3. Null, any other member and a value of another type also give 0, so 0 cannot tell
    /// PointInfo from a fallback.
    /// </summary>
    public class OrthoImageMenuTypeToIndexConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value == null) {
                return 0;
            }
            try {
                var imageType = (OrthoImageMenuType)value;
                switch (imageType) {
                    case OrthoImageMenuType.PointInfo:
                        return 0;
                    case OrthoImageMenuType.LineInfo:
                        return 1;
                    case OrthoImageMenuType.PlaneInfo:
                        return 2;
                    case OrthoImageMenuType.FeatureInfo:
                        return 3;
                    default:
                        return 0;
                }
            } catch {
                return 0;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
