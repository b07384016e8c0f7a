/*
 * A XAML markup extension that supplies the values of an enum type, such as a list source. The
 * setter rejects non-enum types at once. ProvideValue returns the values, with one extra leading
 * slot when the type is a nullable enum.
 */
using System;
using System.Windows.Markup;

namespace Evmeto.RunbookStudio.Helpers;

public class EnumBindingSourceExtension : MarkupExtension
{
    public EnumBindingSourceExtension(Type? enumType)
    {
        EnumType = enumType;
    }

    public Type? EnumType
    {
        get { return _enumType; }
        set
        {
            if (value != _enumType)
            {
                // Null is accepted here but makes ProvideValue throw. Nullable<T> is unwrapped, so
                // nullable enums pass the check.
                if (null != value)
                {
                    Type enumType = Nullable.GetUnderlyingType(value) ?? value;

                    if (!enumType.IsEnum)
                    {
                        throw new ArgumentException("Type must be for an Enum.");
                    }
                }

                _enumType = value;
            }
        }
    }

    public override object ProvideValue(IServiceProvider serviceProvider)
    {
        if (null == _enumType)
        {
            throw new InvalidOperationException("The EnumType must be specified.");
        }

        Type actualEnumType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
        Array enumValues = Enum.GetValues(actualEnumType);

        if (actualEnumType == _enumType)
        {
            return enumValues;
        }

        // For a nullable enum the array is one longer and the values start at index 1, while index
        // 0 holds the enum's default value. An enum with three members gives four entries.
        Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
        enumValues.CopyTo(tempArray, 1);
        return tempArray;
    }

    private Type? _enumType;
}
