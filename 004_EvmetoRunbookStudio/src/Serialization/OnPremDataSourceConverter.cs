/*
 * Converts a locally stored data source into an executable-view value descriptor by dispatching it
 * to a private visitor that holds the target parameter. Each Visit overload returns null when the
 * source's name, expression or value is empty, and otherwise wraps it in the matching descriptor.
 * Constant values are the only case that uses the parameter: DateTime values are marked as UTC,
 * and other values are converted to the parameter's declared type. When that path throws, an
 * InvalidRunbookException names the parameter.
 */
#nullable disable
namespace Evmeto.RunbookStudio.Serialization;

using System;
using System.Globalization;
using EnsureThat;
using Evmeto.Azure.GraphRunbook.Model;
using Evmeto.Azure.GraphRunbook.Model.ExecutableView;
using Evmeto.RunbookStudio.Common.Helpers;
using Evmeto.RunbookStudio.Shared.Exceptions;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;
using Parameter = Evmeto.RunbookStudio.Shared.Models.Parameter;
using StringExtensions = Evmeto.RunbookStudio.Shared.Extensions.StringExtensions;

public sealed class OnPremDataSourceConverter
{
    /// <summary>
    /// Only dataSource is checked for null; parameter is read only when a non-DateTime constant is
    /// visited, so a null parameter fails there and nowhere else.
    /// </summary>
    public static IValueDescriptor Convert(Parameter parameter, IDataSource dataSource)
    {
        Ensure.Any.IsNotNull(dataSource, nameof(dataSource));

        var visitor = new OnPremToAzureDataSourceVisitor(parameter);
        return dataSource.Accept(visitor);
    }

    private class OnPremToAzureDataSourceVisitor : DataSourceVisitorBase<IValueDescriptor>
    {
        private readonly Parameter _parameter;

        public OnPremToAzureDataSourceVisitor(Parameter parameter)
        {
            _parameter = parameter;
        }

        public override IValueDescriptor Visit(ActivityOutputDataSource dataSource)
        {
            var activityName = dataSource.ActivityName;
            if (StringExtensions.IsNullOrEmpty(activityName))
            {
                return null;
            }

            // An empty path becomes null rather than an array holding one empty string; otherwise
            // "Result.Name" splits into ["Result", "Name"].
            var path = StringExtensions.IsNullOrEmpty(dataSource.Path) ? null : dataSource.Path?.Split(".".ToCharArray());
            return new ActivityOutputValueDescriptor(activityName, path);
        }

        public override IValueDescriptor Visit(CertificateAssetDataSource dataSource)
        {
            var certificateName = dataSource.CertificateName;
            if (!StringExtensions.IsNullOrEmpty(certificateName))
            {
                return new AutomationCertificateValueDescriptor(certificateName);
            }

            return null;
        }

        public override IValueDescriptor Visit(ConnectionAssetDataSource dataSource)
        {
            var connectionName = dataSource.ConnectionName;
            if (!StringExtensions.IsNullOrEmpty(connectionName))
            {
                return new AutomationConnectionValueDescriptor(connectionName);
            }

            return null;
        }

        public override IValueDescriptor Visit(ConstantValueDataSource dataSource)
        {
            var value = dataSource.Value;
            // A constant whose text is empty yields no descriptor at all; an intentional empty
            // string arrives as EmptyStringConstantValueDataSource instead.
            if (value == null || StringExtensions.IsNullOrEmpty(value.ToString()))
            {
                return null;
            }

            if (value is DateTime dateTime)
            {
                // SpecifyKind changes only the Kind flag and not the clock time: 10:00 Local
                // becomes 10:00 Utc. Dates also skip the type conversion below.
                value = DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
                return new ConstantValueDescriptor(value);
            }

            var type = TypeHelper.GetUnderlyingTypeFromName(_parameter.TypeName);
            // ChangeType already turns its own conversion failures into the value's string form,
            // so this catch is reached only when something else throws.
            try
            {
                return new ConstantValueDescriptor(ChangeType(value, type));
            }
            catch (Exception)
            {
                throw InvalidConstantValueDataSourceException(type.Name);
            }
        }

        public override IValueDescriptor Visit(CredentialAssetDataSource dataSource)
        {
            var credentialName = dataSource.CredentialName;
            if (!StringExtensions.IsNullOrEmpty(credentialName))
            {
                return new AutomationCredentialValueDescriptor(credentialName);
            }

            return null;
        }

        /// <summary>
        /// Explicit empty-string and null constants get their own descriptors, unlike an empty
        /// ConstantValueDataSource, which yields null.
        /// </summary>
        public override IValueDescriptor Visit(EmptyStringConstantValueDataSource dataSource)
        {
            return new EmptyStringConstantValueDescriptor();
        }

        public override IValueDescriptor Visit(NullConstantValueDataSource dataSource)
        {
            return new NullConstantValueDescriptor();
        }

        public override IValueDescriptor Visit(RunbookParameterDataSource dataSource)
        {
            var parameterName = dataSource.ParameterName;
            if (!StringExtensions.IsNullOrEmpty(parameterName))
            {
                return new RunbookParameterValueDescriptor(parameterName);
            }

            return null;
        }

        public override IValueDescriptor Visit(PowerShellExpressionDataSource dataSource)
        {
            var expression = dataSource.Expression;
            if (!StringExtensions.IsNullOrEmpty(expression))
            {
                return new PowerShellExpressionValueDescriptor(dataSource.Expression);
            }

            return null;
        }

        public override IValueDescriptor Visit(VariableAssetDataSource dataSource)
        {
            var variableName = dataSource.VariableName;
            if (!StringExtensions.IsNullOrEmpty(variableName))
            {
                return new AutomationVariableValueDescriptor(variableName);
            }

            return null;
        }

        /// <summary>
        /// A NullDataSource means no value is bound, the same result as an empty name.
        /// </summary>
        public override IValueDescriptor Visit(NullDataSource dataSource)
        {
            return null;
        }

        /// <summary>
        /// Narrows the target type before converting: arrays use their element type,
        /// Nullable&lt;T&gt; uses T, and SwitchParameter uses bool. For example, "3.5" for a
        /// double[] parameter becomes the single double 3.5, not an array. Any failure returns the
        /// string form instead of throwing, so "abc" for an int stays "abc".
        /// </summary>
        private static object ChangeType(object value, Type conversionType)
        {
            try
            {
                if (value == null)
                {
                    return null;
                }

                // With no known type, or object, the value passes through unchanged.
                if (conversionType == null || conversionType == typeof(object))
                {
                    return value;
                }

                if (conversionType.IsArray)
                {
                    conversionType = conversionType.GetElementType() ?? typeof(object);
                }

                if (conversionType.IsNullable())
                {
                    conversionType = Nullable.GetUnderlyingType(conversionType) ?? typeof(object);
                }

                if (conversionType == typeof(System.Management.Automation.SwitchParameter))
                {
                    conversionType = typeof(bool);
                }

                // Invariant culture makes "1.5" parse the same way whatever the user's locale is.
                return System.Convert.ChangeType(value, conversionType, CultureInfo.InvariantCulture);
            }
            catch
            {
                return value?.ToString();
            }
        }

        private InvalidRunbookException InvalidConstantValueDataSourceException(string typeName)
        {
            return new InvalidRunbookException($"You must provide a valid {typeName} value for the data source assigned to parameter '{_parameter.DisplayName}'.");
        }
    }
}
