/*
 * Renders each kind of runbook data source as the PowerShell expression text that reads that value
 * inside a generated script. As a visitor, the data source picks which Visit overload runs: asset
 * sources become calls to the Get-Automation cmdlets with the name in a single-quoted literal,
 * activity outputs become indexer expressions on $ActivityOutput with an optional property path,
 * and free-form expressions are wrapped only as far as needed to act as one argument. Constant
 * values are left to subclasses. The static helpers hold the quoting rules: single quotes are
 * doubled, and path segments that are not plain identifiers are quoted.
 */
using System;
using System.Linq;
using System.Text;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Discovery.Core
{
    public abstract class DataSourceFormatterBase : IDataSourceVisitor<string>
    {
        private const string ActivityOutputPrefix = "$ActivityOutput[";
        private const char ActivityOutputSuffix = ']';
        private const char DotChar = '.';
        private const string DotString = ".";
        private const string SingleQuote = "'";
        private const string SingleQuoteEscape = "''";
        private const string SingleQuoteClosingParens = "')";
        private const string NullValueString = "$null";
        private const char VariableChar = '$';
        private const string StartScriptBlock = "(&{";
        private const string EndScriptBlock = "})";
        private const string HereString = "@";
        private const string StartParens = "(";
        private const string EndParens = ")";
        private const char UnderScoreChar = '_';

        /// <summary>
        /// For activity Step1 with path Output.Display Name the result is
        /// $ActivityOutput['Step1'].Output.'Display Name'; with an empty or null path it stops at
        /// $ActivityOutput['Step1'].
        /// </summary>
        public string Visit(ActivityOutputDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            var builder = new StringBuilder(ActivityOutputPrefix);
            // Embedded quotes are doubled, so Bob's Step becomes 'Bob''s Step' inside the
            // brackets.
            var namePart = FormatSingleQuoteString(dataSource.ActivityName);
            builder.Append(namePart);
            builder.Append(ActivityOutputSuffix);

            if (string.IsNullOrEmpty(dataSource.Path))
            {
                return builder.ToString();
            }

            var propertyPath = FormatPropertyPath(dataSource.Path);

            builder.Append(DotChar);
            builder.Append(propertyPath);
            return builder.ToString();
        }

        public string Visit(CertificateAssetDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            // The closing constant supplies both the quote that ends the name literal and the
            // parenthesis, so the call is a parenthesized subexpression usable as an argument,
            // e.g. (Get-AutomationCertificate -Name 'Web''s Cert'). A null name concatenates as
            // nothing, giving -Name ''.
            return "(Get-AutomationCertificate -Name '" + EscapeSingleQuotes(dataSource.CertificateName) + SingleQuoteClosingParens;
        }

        public string Visit(ConnectionAssetDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            return "(Get-AutomationConnection -Name '" + EscapeSingleQuotes(dataSource.ConnectionName) + SingleQuoteClosingParens;
        }

        public string Visit(CredentialAssetDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            return "(Get-AutomationPSCredential -Name '" + EscapeSingleQuotes(dataSource.CredentialName) + SingleQuoteClosingParens;
        }

        public string Visit(EmptyStringConstantValueDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            // Two quote characters, the PowerShell empty string literal ''.
            return SingleQuote + SingleQuote;
        }

        public string Visit(NullConstantValueDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            return NullValueString;
        }

        public string Visit(RunbookParameterDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            // The parameter name is appended to $ without quoting or braces, so VmName becomes
            // $VmName.
            return VariableChar + dataSource.ParameterName;
        }

        public string Visit(PowerShellExpressionDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            // Trimming first means surrounding spaces or blank lines don't count as whitespace in
            // the checks below.
            string value = dataSource.Expression.Trim();

            // Text with no inner whitespace, such as $x or 42, is already one token and is
            // returned unchanged.
            if (DataSourceFormatterBase.ContainsWhiteSpace(value))
            {
                // Multi-line text is run as a script block through the call operator, so several
                // statements yield one value: a two-line body becomes (&{line1 line2}) with its
                // line break kept. Only the exact Environment.NewLine sequence counts here; other
                // line endings fall through to the checks below.
                if (value.Contains(Environment.NewLine))
                {
                    return StartScriptBlock + value + EndScriptBlock;
                }

                // Single-line text starting with @, such as an @(...) array or @{...} hashtable,
                // is returned as is.
                if (value.StartsWith(HereString, StringComparison.Ordinal))
                {
                    return value;
                }

                // Any other single-line text with spaces is parenthesized, so Get-Date -Format o
                // becomes (Get-Date -Format o) and binds as one argument.
                return StartParens + value + EndParens;
            }

            return value;
        }

        /// <summary>
        /// Constant values have no shared rendering here; each subclass decides how to format them.
        /// </summary>
        public abstract string Visit(ConstantValueDataSource dataSource);

        public string Visit(VariableAssetDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException(nameof(dataSource));
            }

            return "(Get-AutomationVariable -Name '" + EscapeSingleQuotes(dataSource.VariableName) + SingleQuoteClosingParens;
        }

        /// <summary>
        /// NullDataSource and RetryDataDataSource produce no expression; callers get null for both.
        /// </summary>
        public string Visit(NullDataSource dataSource)
        {
            return null;
        }

        public string Visit(RetryDataDataSource dataSource)
        {
            return null;
        }

        private static string EscapeSingleQuotes(string value)
        {
            // Null passes through as null instead of throwing, unlike FormatSingleQuoteString
            // below.
            return value?.Replace(SingleQuote, SingleQuoteEscape);
        }

        private static string FormatSingleQuoteString(string value)
        {
            var escaped = value.Replace(SingleQuote, SingleQuoteEscape);
            return SingleQuote + escaped + SingleQuote;
        }

        public static string FormatPropertyPath(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            // Quotes are doubled before splitting, so a segment holding one fails the identifier
            // test below and gets wrapped, yielding a valid quoted name.
            value = value.Replace(SingleQuote, SingleQuoteEscape);

            // Empty segments from leading, trailing or doubled dots are dropped, so a..b.c becomes
            // a.b.c; a segment such as my-prop, with a character other than letter, digit or
            // underscore, becomes 'my-prop'.
            var parts = value
                        .Split(DotString.ToCharArray(), StringSplitOptions.RemoveEmptyEntries)
                        .Select((x) => (ContainsOnlyLetterOrDigitOrUnderScore(x) ? x : SingleQuote + x + SingleQuote));

            return string.Join(DotString, parts);
        }

        public static bool ContainsOnlyLetterOrDigitOrUnderScore(string value)
        {
            // Empty or whitespace-only text returns false, so a segment of just spaces gets
            // quoted. char.IsLetterOrDigit also accepts non-ASCII letters and digits.
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            return value.All(c => char.IsLetterOrDigit(c) || c == UnderScoreChar);
        }

        public static bool ContainsWhiteSpace(string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return value.Any(char.IsWhiteSpace);
        }
    }
}
