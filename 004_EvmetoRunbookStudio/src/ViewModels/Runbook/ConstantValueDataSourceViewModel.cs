/*
 * Edits a constant value. The type is resolved from the stored type name, the stored value is
 * converted to that type, and a numeric input mask is chosen. Later edits to Value are throttled,
 * then DataSource is rebuilt from the converted value and revalidated with a shared validator.
 * Because the base class watches DataSource, the description refreshes as well.
 */
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Runbook;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class ConstantValueDataSourceViewModel : DataSourceViewModelBase<ConstantValueDataSource>
    {
        /// <summary>
        /// Static, so every instance shares one validator.
        /// </summary>
        private static readonly ConstantValueDataSourceViewModelValidator Validator = new ConstantValueDataSourceViewModelValidator();

        private readonly List<SmartOption> _values = new List<SmartOption>();
        private string _mask;
        private object _value;

        public ConstantValueDataSourceViewModel(ConstantValueDataSource dataSource, IEnumerable<SmartOption> options, IMessageService messageService)
        : base(dataSource, messageService)
        {
            // When options are present, TryConvertValue passes values through without converting
            // them.
            _values.AddRange(options);

            TypeName = DataSource.TypeName;
            // An unresolved name falls back to object, whose type code gives an empty mask.
            ValueType = TypeHelper.GetUnderlyingTypeFromName(TypeName) ?? typeof(object);

            // A failed conversion leaves the default value for the type.
            Value = TryConvertValue(DataSource.Value, out var result)
                ? result
                : ValueType.GetDefaultValue();

            Mask = GetMask();

            // Skip(1) drops the value set in the constructor, so the stored DataSource is not
            // rebuilt on construction.
            this.WhenAnyValue(x => x.Value)
                .Skip(1)
                .ThrottleUserInput()
                .Subscribe(_ => OnValueChanged());

            // Replaces the empty result that the base constructor's DataSource subscription
            // already set.
            ValidationResult = Validator.Validate(this);
        }

        public string Mask
        {
            get => _mask;
            set => this.RaiseAndSetIfChanged(ref _mask, value);
        }

        public string TypeName { get; set; }

        public object Value
        {
            get => _value;
            set => this.RaiseAndSetIfChanged(ref _value, value);
        }

        public IEnumerable<SmartOption> Values => _values;

        public Type ValueType { get; }

        private string GetMask()
        {
            switch (Type.GetTypeCode(ValueType))
            {
                case TypeCode.Byte:
                    // Example: Byte gives "{number:0-255}".
                    return '{' + $"number:{byte.MinValue}-{byte.MaxValue}" + '}';
                case TypeCode.Int16:
                    return '{' + $"number:{short.MinValue}-{short.MaxValue}" + '}';
                case TypeCode.Int32:
                    return '{' + $"number:{int.MinValue}-{int.MaxValue}" + '}';
                case TypeCode.Int64:
                    return '{' + $"number:{long.MinValue}-{long.MaxValue}" + '}';
                case TypeCode.SByte:
                    return '{' + $"number:{sbyte.MinValue}-{sbyte.MaxValue}" + '}';
                case TypeCode.UInt16:
                    return '{' + $"number:{ushort.MinValue}-{ushort.MaxValue}" + '}';
                case TypeCode.UInt32:
                    return '{' + $"number:{uint.MinValue}-{uint.MaxValue}" + '}';
                case TypeCode.UInt64:
                    return '{' + $"number:{ulong.MinValue}-{ulong.MaxValue}" + '}';
                default:
                    return string.Empty;
            }
        }

        private void OnValueChanged()
        {
            // A failed conversion yields an empty ConstantValueDataSource. In both branches
            // TypeName is then copied from the view model.
            DataSource = TryConvertValue(Value, out var result)
                ? new ConstantValueDataSource(result, ValueType.Name)
                : new ConstantValueDataSource();

            DataSource.TypeName = TypeName;

            // Must follow the DataSource assignment, because that assignment makes the base class
            // store DoValidate's result, which this line then overwrites.
            ValidationResult = Validator.Validate(this);
        }

        /// <summary>
        /// Checks run in order: empty, option list, DateTime, numeric, pass-through. Null or empty
        /// text counts as success with an empty string, even for numeric types.
        /// </summary>
        private bool TryConvertValue(object value, out object result)
        {
            try
            {
                if (value == null || value.ToString().IsNullOrEmpty())
                {
                    result = string.Empty;
                    return true;
                }

                if (Values.Any())
                {
                    result = value;
                    return true;
                }

                if (value is DateTime dateValue)
                {
                    // SpecifyKind only relabels the kind; the clock value is not shifted.
                    result = DateTime.SpecifyKind(dateValue, DateTimeKind.Utc);
                    return true;
                }

                if (ValueType.IsNumericType())
                {
                    // With invariant culture "1.5" parses with a dot. Example: "abc" for Int32
                    // throws FormatException, and "300" for Byte throws OverflowException; both
                    // return false.
                    result = Convert.ChangeType(value, ValueType, CultureInfo.InvariantCulture);
                    return true;
                }

                result = value;
                return true;
            }
            catch (InvalidCastException)
            {
                result = null;
            }
            catch (FormatException)
            {
                result = null;
            }
            catch (OverflowException)
            {
                result = null;
            }

            // Only reached through one of the catch blocks.
            return false;
        }
    }
}
