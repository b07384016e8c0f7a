/*
 * Turns a tree of graphical conditions into a single PowerShell boolean expression string.
 * Generate hands the root condition to a new ConditionVisitor. Groups recurse into their children,
 * and comparisons render both operands through a nested DataSourceVisitor and join them with a
 * PowerShell comparison operator. The condition visitor records the first group it visits as the
 * root, so that only nested groups get parentheses. Constant operands are rendered by the
 * formatter from PowerShellFormatProvider.
 */
using System.Globalization;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Helpers;

internal sealed class PowerShellConditionGenerator
{
    private class DataSourceVisitor : DataSourceVisitorBase<string>
    {
        /// <summary>
        /// The formatter is created on the first constant this visitor renders and then reused for
        /// every later constant.
        /// </summary>
        private readonly Lazy<ICustomFormatter> _formatter = new Lazy<ICustomFormatter>(GetConstantValueFormatter);

        public override string Visit(ConstantValueDataSource dataSource)
        {
            // TypeName goes in as the format argument and acts as a type hint. For example, a
            // string value "5" with TypeName "System.Int32" is rendered as 5 rather than as quoted
            // text.
            return _formatter.Value.Format(dataSource.TypeName, dataSource.Value, CultureInfo.InvariantCulture);
        }

        public override string Visit(NullConstantValueDataSource dataSource)
        {
            return PowerShellFormatProvider.NullString;
        }

        public override string Visit(ActivityOutputDataSource dataSource)
        {
            var activityName = dataSource.ActivityName.ToSingleQuoteString();

            // With no path the whole output object is referenced; otherwise the formatted property
            // path is appended after a dot.
            if (dataSource.Path.IsNullOrEmpty())
            {
                return $"$ActivityOutput[{activityName}]";
            }

            var path = dataSource.Path.FormatPropertyPath();

            return $"$ActivityOutput[{activityName}].{path}";
        }

        public override string Visit(CertificateAssetDataSource dataSource)
        {
            // Single quotes in the name are doubled, which is how PowerShell escapes them inside a
            // single-quoted string. For example, O'Neil becomes 'O''Neil'. A null name gives empty
            // quotes. The parentheses let the cmdlet call stand as an operand in a comparison.
            return $"(Get-AutomationCertificate -Name '{dataSource.CertificateName?.Replace("'", "''")}')";
        }

        public override string Visit(ConnectionAssetDataSource dataSource)
        {
            return $"(Get-AutomationConnection -Name '{dataSource.ConnectionName?.Replace("'", "''")}')";
        }

        public override string Visit(CredentialAssetDataSource dataSource)
        {
            return $"(Get-AutomationPSCredential -Name '{dataSource.CredentialName?.Replace("'", "''")}')";
        }

        public override string Visit(EmptyStringConstantValueDataSource dataSource)
        {
            return "''";
        }

        public override string Visit(RunbookParameterDataSource dataSource)
        {
            // The parameter name is placed after $ exactly as given, without the
            // FormatPropertyPath call that the menu builder applies to parameter names.
            return $"${dataSource.ParameterName}";
        }

        public override string Visit(PowerShellExpressionDataSource dataSource)
        {
            return dataSource.Expression.FormatPowerShellExpression();
        }

        public override string Visit(VariableAssetDataSource dataSource)
        {
            return $"(Get-AutomationVariable -Name '{dataSource.VariableName?.Replace("'", "''")}')";
        }

        public override string Visit(RetryDataDataSource dataSource)
        {
            // Any other RetryDataType value renders as an empty operand.
            return dataSource.RetryDataType switch
            {
                RetryDataType.NumberOfAttempts => "$RetryData.NumberOfAttempts",
                RetryDataType.TotalDuration => "$RetryData.TotalDuration",
                RetryDataType.OutputCount => "$RetryData.Output.Count",
                _ => string.Empty
            };
        }

        /// <summary>
        /// The cast succeeds because PowerShellFormatProvider returns its formatter when asked for
        /// ICustomFormatter.
        /// </summary>
        private static ICustomFormatter GetConstantValueFormatter()
        {
            var provider = new PowerShellFormatProvider();

            return (ICustomFormatter) provider.GetFormat(typeof(ICustomFormatter));
        }
    }

    private class ConditionVisitor : IGraphicalConditionVisitor<string>
    {
        private readonly DataSourceVisitor _dataSourceVisitor = new DataSourceVisitor();

        /// <summary>
        /// This is set once, by the first group visited, and is never reset, so a visitor is only
        /// good for a single Generate call.
        /// </summary>
        private IGraphicalCondition? _root;

        public string Visit(GraphicalComparisonCondition condition)
        {
            // The left operand is rendered first, then the right, and then the operator is mapped.
            // An unknown operator therefore throws ArgumentException only after both operands have
            // been rendered.
            var leftOperand = condition.LeftOperand.Accept(_dataSourceVisitor);
            var rightOperand = condition.RightOperand.Accept(_dataSourceVisitor);

            var @operator = EvaluateOperator(condition.Operator);

            return $"{leftOperand} {@operator} {rightOperand}";
        }

        public string Visit(GraphicalConditionGroup condition)
        {
            _root ??= condition;

            switch (condition.Conditions.Count)
            {
                // An empty group contributes nothing, and a parent group filters that empty text
                // out.
                case 0:
                    return string.Empty;
                case 1:
                    // A group with one child returns the child unchanged, with no parentheses even
                    // when the group is nested.
                    return condition.Conditions[0].Accept(this);
                default:

                    // Children that render as empty text are dropped so no operator is left
                    // dangling. For example, children "a", "" and "(b -or c)" under And give "a
                    // -and (b -or c)".
                    var parts = condition.Conditions.Select(x => x.Accept(this) ?? "").Where(x => x.IsNotNullOrEmpty()).ToList();
                    var combinedParts = string.Join(
                        condition.LogicalOperator == LogicalOperator.And ? " -and " : " -or ",
                        parts);

                    // Only add parentheses for child-groups, not for the root group
                    if (!ReferenceEquals(_root, condition))
                    {
                        // PowerShell gives -and and -or equal precedence and evaluates them left
                        // to right, so the parentheses keep each nested group's grouping.
                        return $"({combinedParts})";
                    }

                    return combinedParts;
            }
        }

        private static string EvaluateOperator(ConditionOperator @operator)
        {
            switch (@operator)
            {
                case ConditionOperator.EqualTo:
                    return "-eq";
                case ConditionOperator.NotEqualTo:
                    return "-ne";
                case ConditionOperator.GreaterThan:
                    return "-gt";
                case ConditionOperator.GreaterThanOrEqual:
                    return "-ge";
                case ConditionOperator.LessThan:
                    return "-lt";
                case ConditionOperator.LessThanOrEqual:
                    return "-le";
                case ConditionOperator.Like:
                    return "-like";
                case ConditionOperator.NotLike:
                    return "-notlike";
                case ConditionOperator.Match:
                    return "-match";
                case ConditionOperator.NotMatch:
                    return "-notmatch";
                default:
                    throw new ArgumentException($"The operator '{@operator}' is not valid");
            }
        }
    }

    /// <summary>
    /// A new visitor is needed on every call because ConditionVisitor keeps the root group as
    /// state.
    /// </summary>
    public static string Generate(IGraphicalCondition condition)
    {
        var conditionVisitor = new ConditionVisitor();

        return condition.Accept(conditionVisitor);
    }
}
