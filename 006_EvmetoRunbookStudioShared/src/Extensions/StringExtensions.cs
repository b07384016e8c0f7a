using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;

namespace Evmeto.RunbookStudio.Shared.Extensions
{

    /// <title>StringExtensions Class</title>
    /// <summary>
    /// This class provides an extension methods to String, which use throughout
    /// the project's wide. Here you can see an extensive set of helper methods.
    /// </summary>
    public static class StringExtensions
    {

        /// <summary>
        /// Wraps the value in single quotes and doubles each embedded quote, so "it's" becomes
        /// 'it''s'. Null and empty both give the two-character string ''.
        /// </summary>
        public static string ToSingleQuotedString(this string value)
        {
            if (!value.IsNullOrEmpty())
            {
                return $"'{value.Replace("'","''")}'";
            }
            return "''";
        }

        /// <summary>
        /// Combines the paths.
        /// </summary>
        /// <param name="basePath">The base path.</param>
        /// <param name="path">The path.</param>
        /// <returns> path.</returns>
        public static string CombinePaths(this string basePath, string path)
        {
            // Forward slashes are turned into backslashes after combining, so the result always
            // uses backslash separators whatever the platform. If path is rooted, Path.Combine
            // returns it and basePath is dropped.
            return Path.Combine(basePath, path).Replace("/", @"\");
        }

        /// <summary>
        /// Compresses the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Returns the compressed.</returns>
        public static string Compress(this string value)
        {
            // UTF-8 bytes are compressed and then Base64-encoded so the result can sit in text.
            // Decompress must undo the same steps in reverse order.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value).Compress());
        }

        /// <summary>
        /// Determines whether this instance contains the specified comparison value.
        /// </summary>
        /// <param name="inputValue">The input value.</param>
        /// <param name="comparisonValue">The comparison value.</param>
        /// <param name="comparisonType">The type of sting comparison to apply.</param>
        /// <returns>
        ///   <c>true</c> if the specified value contains the input value; otherwise, <c>false</c>.</returns>
        public static bool Contains(this string inputValue, string comparisonValue, StringComparison comparisonType)
        {
            // A null comparisonValue makes IndexOf throw. An empty comparisonValue gives index 0,
            // so the result is true.
            return inputValue.IndexOf(comparisonValue, comparisonType) != -1;
        }

        public static bool ContainsIgnoreCase(this string source, string other)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            return Contains(source, other, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether it contains a new line.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Returns True if value contains new line.</returns>
        public static bool ContainsNewLine(this string value)
        {
            // A "\r\n" pair already contains '\n', so the first test alone decides the result. A
            // lone '\r' does not count as a new line.
            return value.Contains('\n') || value.Contains("\r\n");
        }

        /// <summary>
        /// Indicates wither the value contains whitespaces.
        /// </summary>
        /// <param name="value">the input value</param>
        /// <returns>true if the input value is not null and contains any whitespaces; false otherwise.</returns>
        public static bool ContainsWhiteSpace(this string value)
        {
            return value != null && value.Any(Char.IsWhiteSpace);
        }

        /// <summary>
        /// Indicates whether the string contains only letters, digit or underscore. this
        /// is useful when checking if a  string value represents a valid identifier
        /// without escaping.
        /// </summary>
        /// <param name="value">the input string.</param>
        /// <returns>true if string contains only letter or digit or underscore; otherwise,false.</returns>
        public static bool ContainsOnlyLetterOrDigitOrUnderScore(this string value)
        {
            // Null, empty and all-whitespace input are rejected before the character test.
            // char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII.
            return !String.IsNullOrWhiteSpace(value) && value.All(c => char.IsLetterOrDigit(c) || c == '_');
        }

        /// <title>ToSingleQuoteString </title>
        /// <summary>
        /// Formats the String as according to the rules defined by SQS (
        /// Single Quote String format).
        /// </summary>
        /// <example>
        /// <code>
        /// var str = "Don't".ToSingleQuoteString();
        /// </code>
        /// </example>
        /// <seealso cref="System.String" />
        /// <param name="value">The string to operate on</param>
        /// <returns>Returns a single quote string.</returns>
        public static string ToSingleQuoteString(this string value)
        {
            // Unlike ToSingleQuotedString, this throws on null and gives '' for an empty string.
            string valueToSQS = value.Replace("'", "''");
            return "'" + valueToSQS + "'";
        }

        /// <title>FormatPropertyPath</title>
        /// <summary>
        /// Format the  given property path in such a way that each part of the path is formatted
        /// according to specific formatting rules which depend upon the data.
        /// </summary>
        /// <example>
        /// <code>
        ///
        /// var path = "names.1".FormatPropertyPath()
        ///
        /// </code>
        /// </example>
        /// <seealso cref="StringExtensions.ContainsOnlyLetterOrDigitOrUnderScore" />
        /// <param name="value">the given property path</param>
        /// <returns>the formatted property path</returns>
        public static string FormatPropertyPath(this string value)
        {
            // Quotes are doubled before splitting so that any part that then gets quoted is
            // already escaped. Splitting drops empty parts, so "a..b" becomes "a.b".
            value = value.Replace("'", "''");
            // A part such as "1" passes the identifier test, so "names.1" stays "names.1", while
            // "my name" becomes 'my name'.
            var parts = value.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(x => x.ContainsOnlyLetterOrDigitOrUnderScore() ? x : "'" + x + "'");
            return string.Join(".", parts);
        }

        /// <title>Convert to Secure String</title>
        /// <summary>
        /// Creates a secure string from the input string(s).
        /// </summary>
        /// <param name="password">Used to passwowrd a secure string.</param>
        /// <returns>The secure string generated from the specified string.</returns>
        public static SecureString ConvertToSecureString(this string password)
        {
            // Null gives an empty SecureString rather than an exception. The returned instance is
            // not made read-only.
            if (password == null)
            {
                return new SecureString();
            }

            var securePassword = new SecureString();
            foreach (char c in password.ToCharArray())
            {
                securePassword.AppendChar(c);
            }

            return securePassword;
        }

        /// <title>Convert to Unsecure String</title>
        /// <summary>
        /// This method converts a secure string into readable text.
        /// </summary>
        /// <remarks>
        /// The string is copied into unmanaged memory that is not under the control
        /// of the .NET Garbage Collector, and that copy is zeroed and freed immediately
        /// after it has been read.
        /// </remarks>
        /// <seealso cref="System.Security.SecureString" />
        /// <param name="securePassword">The secure string which is to be made into plain text for processing.</param>
        /// <returns>A string in plain text that represents the value of the input string</returns>
        public static string ConvertToUnsecureString(this SecureString securePassword)
        {
            if (securePassword == null)
            {
                return string.Empty;
            }

            // The pointer starts at zero so the finally block has a defined value to pass if the
            // copy to unmanaged memory throws.
            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // This runs after PtrToStringUni has produced the managed string, so the managed
                // copy is the only one left once the method returns.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// Decompresses the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Returns the decompressed string.</returns>
        public static string Decompress(this string value)
        {
            // Throws FormatException if the input is not valid Base64. This reverses Compress.
            var bytes = Convert.FromBase64String(value).Decompress();
            return Encoding.UTF8.GetString(bytes);
        }

        /// <title>EnsureEndsWith</title>
        /// <summary>
        /// Ensures that the string ends with the specified suffix. If it does not end with the
        /// specified suffix, append it to the string.
        /// </summary>
        /// <seealso cref="System.String.EndsWith(string)" />
        /// <param name="value">current string object on which this method was invoked.</param>
        /// <param name="suffix">suffix which is appended if the value does not end with it.</param>
        /// <param name="comparisonType">specifies how the value and suffix will be compared.</param>
        /// <returns>the input string if value ends with suffix; otherwise, concatenation of the value and suffix.</returns>
        public static string EnsureEndsWith(this string value, string suffix, StringComparison comparisonType = StringComparison.Ordinal)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // A null suffix makes EndsWith throw. An empty suffix always matches, so value comes
            // back unchanged.
            if (!value.EndsWith(suffix, comparisonType))
            {
                return value + suffix;
            }

            return value;
        }

        /// <title>EnsureSentenceStartsWithUpper</title>
        /// <summary>
        /// This method ensures that the sentence start with an upper case char. This may be useful
        /// after performing some manipulation in the string which may produce lower case char in the
        /// beginning.
        /// </summary>
        /// <example>
        /// <code>
        /// string actualString = "hello".EnsureSentenceStartsWithUpper();
        /// string expectedString = "Hello";
        /// Assert.AreEqual(expectedString, actualString);
        /// </code>
        /// </example>
        /// <param name="value">the string object on which this method was invoked.</param>
        /// <returns>a sentence prefixed with an upper case char; otherwise, empty string.</returns>
        public static string EnsureSentenceStartsWithUpper(this string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // The empty string is handled here because First() would throw on it.
            switch (value)
            {
                case "":
                    return String.Empty;
            }

            // Only the first UTF-16 unit is upper-cased, and the rest is left as it is. "hELLO"
            // becomes "HELLO".
            return value.First().ToString(CultureInfo.InvariantCulture).ToUpperInvariant() + value.Substring(1);
        }

        /// <title>EnsureStartsWith</title>
        /// <summary>
        /// Ensures that the string starts with the specified prefix. If the value
        /// does not start with the specified prefix, it prepends the prefix to the
        /// value and returns it.
        /// </summary>
        /// <seealso cref="string.StartsWith(string)" />
        /// <param name="value">current string object on which this method was invoked.</param>
        /// <param name="prefix">prefix which is prepended if the value does not start with it.</param>
        /// <returns>the input string if value starts with prefix; otherwise, concatenation of prefix and value.</returns>
        public static string EnsureStartsWith(this string value, string prefix)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Ordinal comparison, so case and culture never cause a match that ordinal comparison
            // would not.
            if (!value.StartsWith(prefix, StringComparison.Ordinal))
            {
                return prefix + value;
            }

            return value;
        }

        /// <summary>
        /// Determines whether this instance and a specified object, which is also a <see cref="System.String"/> object, have the same value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified value equals ignore case; otherwise, <c>false</c>.
        /// </returns>
        public static bool EqualsIgnoreCase(this string value, string other)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return value.Equals(other, StringComparison.OrdinalIgnoreCase);
        }

        /// <title>FormatPowerShellExpression</title>
        /// <summary>
        /// This method properly formats the input data as a valid PowerShell expression.
        /// </summary>
        /// <seealso cref="string.Trim()"/>
        /// <seealso cref="StringExtensions.ContainsWhiteSpace" />
        /// <param name="expression">An expression in string formated as PowerShell expression.</param>
        /// <returns>
        /// A string properly formatted as powershell expression; otherwise, expression.
        /// </returns>
        public static string FormatPowerShellExpression(this string expression)
        {
            if (expression == null)
            {
                throw new ArgumentNullException("expression");
            }

            // The whitespace tests below see the trimmed text, so leading or trailing spaces alone
            // never cause wrapping.
            expression = expression.Trim();

            // Text without inner whitespace is returned as it is, for example $x or 42.
            if (expression.ContainsWhiteSpace())
            {
                // Text starting with '@' is returned before the new-line test, so a multi-line @
                // expression is never wrapped in a script block.
                if (expression.StartsWith("@", StringComparison.Ordinal))
                {
                    return expression;
                }

                if (expression.ContainsNewLine())
                {
                    // wrap it in an script block
                    return "(&{" + expression + "})";
                }

                // Text that both starts and ends with a quote of the same kind is treated as a
                // quoted literal and left as it is. Only the outer characters are checked.
                if (expression.StartsWith("'", StringComparison.Ordinal) && expression.EndsWith("'", StringComparison.OrdinalIgnoreCase))
                {
                    return expression;
                }

                if (expression.StartsWith("\"", StringComparison.Ordinal) && expression.EndsWith("\"", StringComparison.OrdinalIgnoreCase))
                {
                    return expression;
                }

                // Any other expression that contains whitespace is grouped, so "1 + 2" becomes "(1
                // + 2)".
                return "(" + expression + ")";
            }

            return expression;
        }

        /// <title> Format With </title>
        /// <summary>
        /// This method formats the specified value by replacing any format items in the data
        /// with the string representation of a corresponding object in the invariant culture.
        /// </summary>
        /// <remarks>
        /// Format items are indicated by an index enclosed in braces ({0}) referring to an
        /// object in the list of parameters.
        /// To include a literal brace ({}) in format specification, use escape sequence.
        /// </remarks>
        /// <example>
        /// value = "Test Text Item is {0} {1} and the {0}{1}{0}"
        /// parameters ={"Range","15"}
        /// </example>
        /// <seealso cref="System.String.Format(System.IFormatProvider,string,object[])" />
        /// <param name="value">a format specification which is composite format string.</param>
        /// <param name="parameters">a collection of parameters to be formatted.</param>
        /// <returns>a copy of the value which contain a format specification will be
        /// replaced by the string representation of the corresponding parameter value</returns>
        public static string FormatWith(this string value, params object[] parameters)
        {
            // The invariant culture keeps numbers and dates the same on every machine. A
            // mismatched placeholder such as {2} with two parameters throws FormatException.
            return String.Format(CultureInfo.InvariantCulture, value, parameters);
        }

        /// <title>FromBase64String</title>
        /// <summary>
        /// This method converts the specified string, which in base64 to its equivalent string output.
        /// </summary>
        /// <seealso cref="StringExtensions.IsNullOrEmpty(string)" />
        /// <seealso cref="System.Convert.FromBase64String(string)" />
        /// <param name="encodedValue">string to be converted</param>
        /// <param name="encoding">encoding used to read the decoded bytes; UTF-8 if not given</param>
        /// <returns>decoded string</returns>
        public static string FromBase64String(this string encodedValue, Encoding encoding = null)
        {
            // Null and empty both give an empty string. Any other input that is not valid Base64
            // throws FormatException.
            if (encodedValue.IsNullOrEmpty())
            {
                return string.Empty;
            }

            encoding = encoding ?? Encoding.UTF8;

            byte[] decodedBytes = Convert.FromBase64String(encodedValue);
            return encoding.GetString(decodedBytes);
        }

        /// <title>GetBackingFieldName</title>
        /// <summary>
        ///This method converts a property name to the name of its backing field. A backing field
        ///is a field that is automatically generated by a language and not accessible from code.
        /// </summary>
        /// <example>
        /// <code>
        /// string actualBackingFieldName = "Test".GetBackingFieldName();
        /// string expectedBackingFieldName = "&lt;Test&gt;k__BackingField";
        /// Assert.AreEqual(expectedBackingFieldName, actualBackingFieldName);
        /// </code>
        /// </example>
        /// <param name="propertyName">name of the property</param>
        /// <returns>a string that represents the backing field name</returns>
        public static string GetBackingFieldName(this string propertyName)
        {
            // Builds the compiler-generated name for an auto-property's backing field, for example
            // "<Test>k__BackingField".
            return "<" + propertyName + ">k__BackingField";
        }

        /// <title>GetRelativePath</title>
        /// <summary>
        /// This method is used to determine the relative path of a file or folder, based on
        /// the specified base path and full paths.
        /// </summary>
        /// <param name="fullPath">The full path of a file or folder</param>
        /// <param name="basePath">The base path from which to determine the relative path.</param>
        /// <returns> the relative path for the given full path and base path</returns>
        public static string GetRelativePath(this string fullPath, string basePath)
        {
            if (string.IsNullOrEmpty(fullPath))
            {
                throw new ArgumentNullException("fullPath");
            }
            if (string.IsNullOrEmpty(basePath))
            {
                throw new ArgumentNullException("basePath");
            }
            // Uri.MakeRelativeUri treats a base without a trailing separator as a file and drops
            // its last segment, so a backslash is added to mark it as a folder.
            if (!basePath.EndsWith("\\", StringComparison.Ordinal))
            {
                basePath += "\\";
            }

            // Both paths must be absolute, or the Uri constructor throws. URI escaping is removed
            // from the result, so a space comes back as a space.
            Uri pathUri = new Uri(fullPath);
            Uri folderUri = new Uri(basePath);
            return Uri.UnescapeDataString(folderUri.MakeRelativeUri(pathUri).ToString()).Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// Gets the short commit id from the full commit id.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Returns the first seven characters.</returns>
        /// <exception cref="System.ArgumentNullException">value</exception>
        public static string GetShortCommitId(this string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Any string shorter than 7 characters makes Substring throw
            // ArgumentOutOfRangeException.
            return value.Substring(0, 7);
        }

        /// <title>GetStableHashCode </title>
        /// <summary>
        /// Gets the stable hash code, which does not vary between processes or runtimes.
        /// </summary>
        /// <seealso cref="System.String"/>
        /// <param name="value">The value for which the hash code will be obtained.</param>
        /// <returns> A 32-bit signed hash code calculated from the value of the current instance</returns>
        public static int GetStableHashCode(this string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // Overflow must wrap around here. A checked context would throw on long input.
            unchecked
            {
                int hash1 = 5381;
                int hash2 = hash1;

                // Two interleaved djb2-style hashes run over the even and odd characters. Hashing
                // stops at the first '\0', so "ab\0c" and "ab" hash the same.
                for (int i = 0; i < value.Length && value[i] != '\0'; i += 2)
                {
                    hash1 = ((hash1 << 5) + hash1) ^ value[i];
                    // For an odd length, the last character goes only into hash1.
                    if (i == value.Length - 1 || value[i + 1] == '\0')
                    {
                        break;
                    }

                    hash2 = ((hash2 << 5) + hash2) ^ value[i + 1];
                }

                // Combines the two halves with a fixed multiplier. The result depends only on the
                // characters, never on the process, so it can be stored.
                return hash1 + (hash2 * 1566083941);
            }
        }

        /// <title>If Null Or Empty</title>
        /// <summary>
        /// Evaluates the null or empty value
        /// </summary>
        /// <seealso cref="string.IsNullOrEmpty(string)" />
        /// <param name="value">value to evaluate the null or empty</param>
        ///   <param name="defaultValue">this value is returned if the input value is null or empty.</param>
        /// <returns>
        /// if input value is empty it will return default value otherwise return input
        /// value itself
        /// </returns>
        public static string IfNullOrEmpty(this string value, string defaultValue)
        {
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        /// <title>If Null Or Empty</title>
        /// <summary>
        /// Evaluates the null or empty value
        /// </summary>
        /// <seealso cref="string.IsNullOrEmpty(string)" />
        /// <param name="value">value to evaluate the null or empty</param>
        /// <param name="func">specifies a function that will evaluated if input value is empty</param>
        /// <returns>
        /// if input value is empty evaluate the func figure otherwise return input
        /// value itself
        /// </returns>
        public static string IfNullOrEmpty(this string value, Func<string> func)
        {
            // Null throws here, even though IsNullOrEmpty would also accept it. So func runs only
            // when the value is empty.
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (string.IsNullOrEmpty(value))
            {
                return func();
            }

            return value;
        }

        public static bool IsAlphanumeric(this string value)
        {
            // Underscores and whitespace are rejected. Null and empty give false.
            return value.IsNotNullOrEmpty() && value.All(Char.IsLetterOrDigit);
        }

        public static bool IsAzureGrapicalRunbookPath(this string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            // Path.GetExtension throws on invalid path characters on .NET Framework. The
            // comparison ignores case, so ".graphrunbook" also matches.
            var extension = Path.GetExtension(value);
            return string.Equals(".GraphRunbook", extension, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Checks to see if the value matches the given regular expression pattern.
        /// </summary>
        /// <param name="value">Input string.</param>
        /// <param name="pattern">The regular expression.</param>
        /// <param name="regexOptions">The regular expression options.</param>
        /// <returns>
        /// Returns true if the regular expression finds a match.
        /// </returns>
        public static bool IsMatch(this string value, string pattern, RegexOptions regexOptions = RegexOptions.None)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            // No timeout is set, so the timeout catch only applies when the AppDomain sets a default
            // match timeout. An invalid pattern, such as a search typed halfway, matches nothing.
            try
            {
                return Regex.IsMatch(value, pattern, regexOptions);
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        /// <summary>
        /// Indicates wither the input value is not null or empty.
        /// </summary>
        /// <param name="value">the input value.</param>
        /// <returns>
        /// true if the input is not null or is not an empty string; otherwise, false.
        /// </returns>
        public static bool IsNotNullOrEmpty(this string value)
        {
            return !String.IsNullOrEmpty(value);
        }

        public static bool IsNotNullOrEmpty(this SecureString value)
        {
            // Null gives null from ?. and null > 0 is false, so a null SecureString counts as
            // empty.
            return value?.Length > 0;
        }

        /// <summary>
        /// Indicates whether the input string is neither null, empty nor made up only of white-space characters.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <returns>true if the input string contains any non white-space character; otherwise, false.</returns>
        public static bool IsNotNullOrWhiteSpace(this string value)
        {
            return !String.IsNullOrWhiteSpace(value);
        }

        /// <title>Is Null Or Empty</title>
        /// <summary>
        /// Indicates wither the input value is null or empty
        /// </summary>
        /// <seealso cref="string.IsNullOrEmpty(string)" />
        /// <param name="value">value to evaluate</param>
        /// <returns>true if input value is null or empty; otherwise, false.</returns>
        public static bool IsNullOrEmpty(this string value)
        {
            return String.IsNullOrEmpty(value);
        }

        /// <title>IsNullOrWhiteSpace</title>
        /// <summary>
        /// Indicates whether the  input string is null, an empty string or contains only
        /// white-space characters
        /// </summary>
        /// <seealso cref="string.IsNullOrWhiteSpace(string)" />
        /// <param name="value">value to evaluate </param>
        /// <returns> true if input value is null or contains all white-space chars; otherwise, false.</returns>
        public static bool IsNullOrWhiteSpace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }

        public static bool StartsWithWhiteSpace(this string value)
        {
            // Null and empty give false rather than throwing.
            return !value.IsNullOrEmpty() && char.IsWhiteSpace(value, 0);
        }

        /// <summary>
        /// Determines whether the specified value is numeric.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>
        ///   <c>true</c> if the specified value is numeric; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsNumeric(this string value)
        {
            // Uses the current culture, so "1,5" may parse on one machine and not on another. Null
            // gives false.
            return float.TryParse(value, out _);
        }

        /// <title>IsRunbookStudioRunbookPath</title>
        /// <summary>
        /// This method is used to determine whether the input string has the extension
        /// of a RunbookStudio runbook or not, this will help us to differentiate between
        /// different types of runbooks
        /// </summary>
        /// <param name="value">the input string</param>
        /// <returns>true if input string has the ".Runbook" extension; otherwise, false.</returns>
        public static bool IsRunbookStudioRunbookPath(this string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            var extension = Path.GetExtension(value);
            return string.Equals(".Runbook", extension, StringComparison.OrdinalIgnoreCase);
        }

        /// <title> Is Valid Runbook Name</title>
        /// <summary>
        /// This method validates if the runbook name is valid
        /// </summary>
        /// <param name="value"> runbook name</param>
        /// <returns> true for valid, false otherwise </returns>

        public static bool IsValidRunbookName(this string value)
        {
            if (value == null)
            {
                return false;
            }

            // The name must start with an ASCII letter, followed by word characters or hyphens. \w
            // also matches non-ASCII letters and digits.
            return value.IsMatch("^[A-Za-z](?:-|\\w)*$");
        }

        public static bool IsValidRunbookParameterName(this string value)
        {
            if (value == null)
            {
                return false;
            }

            // Like a runbook name, but hyphens are not allowed.
            return value.IsMatch("^[A-Za-z]\\w*$");
        }

        /// <summary>
        /// Searches the specified input string for all occurrences of a
        /// regular expression.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <param name="pattern">The regular expression.</param>
        /// <param name="regexOptions">The regular expression options.</param>
        /// <returns>
        /// Returns a collection of the <see cref="T:System.Text.RegularExpressions.Match" /> objects found by the search. If no
        /// matches are found, the method returns an empty collection object.
        /// </returns>
        public static MatchCollection Matches(this string value, string pattern, RegexOptions regexOptions = RegexOptions.None)
        {
            return Regex.Matches(value, pattern, regexOptions);
        }

        public static bool NotEquals(this string source, string value, StringComparison comparisonType = StringComparison.CurrentCulture)
        {
            // A null source throws NullReferenceException. The default comparison is
            // culture-sensitive and case-sensitive.
            return !source.Equals(value, comparisonType);
        }

        public static bool NotEqualsIgnoreCase(this string source, string other)
        {
            return source.NotEquals(other, StringComparison.OrdinalIgnoreCase);
        }

        public static string ParseBranchName(this string source)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            // Drops the first non-empty segment, the remote's name: "origin/feature/x" gives
            // "feature/x". Input with no '/' comes back unchanged.
            string[] splits = source.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (splits.Length <= 1)
            {
                return source;
            }

            return string.Join("/", splits, 1, splits.Length - 1);
        }

        /// <summary>
        /// Repeats the value a certain number of times.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="repeatCount">The repeat count.</param>
        /// <returns>Returns the repeated value.</returns>
        public static string Repeat(this String value, int repeatCount)
        {
            StringBuilder sb = new StringBuilder();
            // A repeatCount of zero or less is passed to Times as it is.
            repeatCount.Times(() => sb.Append(value));
            return sb.ToString();
        }

        /// <summary>
        /// In a specified input string, replaces all strings that match a specified
        /// regular expression with a specified replacement string.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <param name="pattern">The regular expression.</param>
        /// <param name="replacement">The replacement string.</param>
        /// <param name="regexOptions">The regular expression options.</param>
        /// <returns>
        /// Returns a new string that is identical to the input string,
        /// except that the replacement string takes the place of each matched string.
        /// </returns>
        public static string Replace(this string value, string pattern, string replacement, RegexOptions regexOptions = RegexOptions.None)
        {
            return Regex.Replace(value, pattern, replacement, regexOptions);
        }

        /// <summary>
        /// Splits the specified input string by the delimiter which is specified by a regular expression.
        /// </summary>
        /// <param name="value">The input string.</param>
        /// <param name="pattern">The pattern to search.</param>
        /// <param name="options">The regular expression options.</param>
        /// <returns>the parts of the input string.</returns>
        public static string[] Split(this string value, string pattern, RegexOptions options = RegexOptions.None)
        {
            return Regex.Split(value, pattern, options);
        }

        /// <title>ToBase64String </title>
        /// <summary>
        /// This method encodes the given string into a base-64 based string
        /// </summary>
        /// <param name="value">value to be encoded</param>
        /// <returns> encoded string </returns>
        public static string ToBase64String(this string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        /// <title>ToSafeString</title>
        /// <summary>
        /// This method returns the string value if the source reference is not null,
        /// otherwise it returns empty string
        /// </summary>
        /// <seealso cref="StringExtensions.IfNullOrEmpty(string, string)" />
        /// <param name="source">the object(reference) for which to get the string value</param>
        /// <returns>a string value of the input object reference or an empty string</returns>
        public static string ToSafeString(this object source)
        {
            return (source ?? string.Empty).ToString();
        }

        public static string ToPowerShellProperty(this string value)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }
            string escaped = value.Replace("'", "''");
            // Only whitespace triggers quoting, but quotes are always doubled, so "it's" comes
            // back as "it''s" with no surrounding quotes.
            return !escaped.ContainsWhiteSpace() ? escaped : "'" + escaped + "'";
        }

        /// <title>ToTitleCase</title>
        /// <summary>
        /// Converts the specified string to title case (except for words that are entirely in uppercase, which are considered to be acronyms).
        /// </summary>
        /// <example>
        /// <code>
        /// "War and peace".ToTitleCase()
        /// </code>
        /// </example>
        /// <param name="value">The string to turn into title case</param>
        /// <returns>System.String.</returns>
        public static string ToTitleCase(this string value)
        {
            return CultureInfo.CurrentUICulture.TextInfo.ToTitleCase(value);
        }

        public static string ToVariableName(this string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // Non-alphanumeric names are wrapped in double quotes without escaping any inner
            // double quotes.
            return value.IsAlphanumeric() ? value : "\"" + value + "\"";
        }

        /// <summary>
        /// Trims the '0' characters from the beginning of a string.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>Returns a trimmed value, or null if the input value is null.</returns>
        public static string TrimLeadingZeros(this string value)
        {
            // "000" becomes an empty string, not "0".
            return value?.TrimStart("0".ToCharArray());
        }

        /// <title>Trim To Max Length</title>
        /// <summary>
        /// This method is used to trim the Max Length
        /// </summary>
        /// <param name="value">value to be trimmed</param>
        ///  <param name="maxLength">Trims at specified length</param>
        /// <returns>value trimmed at specified length</returns>
        public static string TrimToMaxLength(this string value, int maxLength)
        {

            // Null passes through. A negative maxLength together with non-empty input makes
            // Substring throw.
            if (value != null && value.Length > maxLength)
            {
                return value.Substring(0, maxLength);
            }
            else
            {
                return value;
            }
        }

        /// <title>Trim To Max Length</title>
        /// <summary>
        /// This method is used to trim the Max Length
        /// </summary>
        /// <param name="value">value to be trimmed</param>
        ///  <param name="maxLength">Trims at specified length</param>
        ///  <param name="suffix">Trimmed text set at end</param>
        /// <returns>value trimmed at specified length with suffix at end</returns>
        public static string TrimToMaxLength(this string value, int maxLength, string suffix)
        {

            if (value != null && value.Length > maxLength)
            {
                // The suffix is added after the cut, so the result is maxLength plus the suffix
                // length.
                return value.Substring(0, maxLength) + suffix;
            }
            else
            {
                return value;
            }
        }

        /// <summary>
        /// Double the underscore characters in an input string.
        /// </summary>
        /// <param name="value">input string</param>
        /// <returns>string with escaped underscores</returns>
        /// <example>
        /// Example input: "Run_Learn_Repeat"
        /// Example output: "Run__Learn__Repeat"
        /// </example>
        public static string EscapeUnderscores(this string value)
        {
            return value?.Replace("_", "__");
        }

        /// <summary>
        /// The three flags are independent. Without UseRegex, the search text is matched literally.
        /// </summary>
        public static bool IsMatch(this string value, string searchText, TextSearchOptions options)
        {
            bool matchCase = (options & TextSearchOptions.MatchCase) != 0;
            bool regex = (options & TextSearchOptions.UseRegex) != 0;
            bool wholeWord = (options & TextSearchOptions.MatchWholeWord) != 0;

            if (regex)
            {
                RegexOptions regexOptions = matchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
                if (wholeWord)
                    return value.IsMatch(@"\b(?:" + searchText + @")\b", regexOptions);

                return value.IsMatch(searchText, regexOptions);
            }

            if (wholeWord)
            {
                RegexOptions regexOptions = matchCase ? RegexOptions.None : RegexOptions.IgnoreCase;
                // The text is escaped so its characters match literally inside the word-boundary
                // pattern.
                var pattern = @"\b" + Regex.Escape(searchText) + @"\b";
                return value.IsMatch(pattern, regexOptions);
            }

            StringComparison stringComparison = matchCase ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            return value.Contains(searchText, stringComparison);
        }

        public static string SkipFirstLine(this string value)
        {
            if (value.IsNullOrEmpty())
            {
                return String.Empty;
            }

            using (StringReader reader = new StringReader(value))
            {
                // skip first line
                reader.ReadLine();
                // The remainder is trimmed, so blank lines right after the first line are dropped
                // too.
                return reader.ReadToEnd().Trim();
            }
        }

        public static string SplitIntoLines(this string value, int maxLength)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            StringBuilder output = new StringBuilder();
            int index = 0;
            int chunkLength;

            while (value.Length > index)
            {
                if (index != 0)
                {
                    output.AppendLine();
                }

                // When a whole window of maxLength fits, the chunk is cut at the last new line in
                // that window; the final partial chunk takes everything that is left.
                chunkLength = (index + maxLength) <= value.Length ? value.Substring(index, maxLength).LastIndexOf(Environment.NewLine, StringComparison.OrdinalIgnoreCase) : value.Length - index;
                // No new line in the window means a hard cut at maxLength.
                chunkLength = chunkLength == -1 ? maxLength : chunkLength;
                // If a window starts with a new line, LastIndexOf can return 0, so chunkLength is 0
                // and index never advances.
                output.Append(value.Substring(index, chunkLength).Trim());
                index += chunkLength;
            }

            return output.ToString();
        }

        public static string GetFirstLine(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return String.Empty;
            }

            using (StringReader reader = new StringReader(value))
            {
                return reader.ReadLine();
            }
        }

        /// <summary>
        /// Converts a string to a stream, which may be useful when performing file uploads without
        /// writing the file to disk.
        /// </summary>
        /// <param name="value">The value to convert to a stream.</param>
        public static MemoryStream GenerateStream(this string value)
        {
            // The stream ignores Dispose, so it stays readable after an upload client disposes it.
            // Throws ArgumentNullException if value is null.
            var stream = new UploadRunbookContentStream(Encoding.UTF8.GetBytes(value));
            stream.Seek(0, SeekOrigin.Begin);
            return stream;
        }

        /// <summary>
        /// Determines whether this instance and another specified string object have the same value.
        /// Ordinal comparison, always case sensitive, culture-insensitive.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="other">The other.</param>
        public static bool EqualsOrdinal(this string value, string other)
        {
            if (value == null && other == null)
                return true;

            // This line is reached only when at least one side is not null, so a single null gives
            // false.
            return value?.Equals(other, StringComparison.Ordinal) ?? false;
        }

        /// <summary>
        /// Compares strings by ordinal, always case sensitive, culture-insensitive
        /// </summary>
        public static int CompareOrdinal(this string value, string other)
        {
            return String.CompareOrdinal(value, other);
        }
    }
}
