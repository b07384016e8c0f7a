/*
 * Splits a cmdlet syntax string into one token per parameter and returns them under the command
 * name, one per line. The scanner tries each token regex, anchored at the start of the remaining
 * text, in a fixed order. The first match is consumed, output tokens are collected and whitespace
 * is dropped. Scanning stops when nothing matches, and any text left over is discarded.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using EnsureThat;

namespace Evmeto.RunbookStudio.Helpers
{
    public sealed class ParameterSetSyntaxFormatter
    {
        private readonly List<ScannerRecognizer> _patterns;
        /// <summary>
        /// Order matters because the first match wins. RequiredParam must come before
        /// RequiredSwitchParam, or "-Name &lt;string&gt;" would be read as the bare switch "-Name".
        /// Positional and option forms have distinct shapes and cannot shadow each other.
        /// </summary>
        private static readonly List<TokenType> TokenTypes = new List<TokenType>
        {
            new TokenType("Whitespace", @"^(\s+)", false),
            new TokenType("CommandName", @"^(\w+-\w+)", true),
            new TokenType("RequiredParam", @"^(-\w+\s<.+?>)", true),
            new TokenType("RequiredPositionalParam", @"^(\[-\w+\]\s<.+?>)", true),
            new TokenType("RequiredParamWithOptions", @"^(-\w+\s\{\w+(?:\s\|\s\w+)*\})", true),
            new TokenType("OptionalParam", @"^(\[-\w+\s<.+?>\])", true),
            new TokenType("OptionalPositionalParam", @"^(\[\[-\w+\]\s<.+?>\])", true),
            new TokenType("OptionalParamWithOptions", @"^(\[-\w+\s\{\w+(?:\s\|\s\w+)*\}\])", true),
            new TokenType("RequiredSwitchParam", @"^(\-\w+)", true),
            new TokenType("OptionalSwitchParam", @"^(\[-\w+\])", true),
            new TokenType("CommonParams", @"^(\[<CommonParameters>\])", true),
        };

        public ParameterSetSyntaxFormatter()
        {
            // One compiled recognizer per token type, in TokenTypes order, is built for each
            // formatter instance.
            _patterns = TokenTypes.Select(x => new ScannerRecognizer(x)).ToList();
        }

        public string Format(string commandName, string syntax)
        {
            Ensure.String.IsNotNull(commandName, nameof(commandName));

            if (string.IsNullOrEmpty(syntax))
            {
                return string.Empty;
            }

            var lines = new List<string> { commandName };
            // Example: commandName "Remove-Thing", syntax "-Name <string> [-Force]". The loop
            // takes "-Name <string>", skips the space, then takes "[-Force]", and the text is
            // empty.
            while (TryMatch(syntax, out var result))
            {
                if (result is null)
                {
                    break;
                }

                if (result.IsOutputToken)
                {
                    lines.Add(result.Text);
                }

                // Each pattern wraps its whole match in group 1, so Length equals the text
                // consumed and the next pass starts right after the token.
                syntax = syntax.Remove(0, result.Length);
            }
            
            // Each token after the command name sits on its own line indented four spaces, giving
            // "Remove-Thing", "    -Name <string>" and "    [-Force]" for the example above.
            return string.Join(System.Environment.NewLine + "    ", lines);
        }

        private bool TryMatch(string text, [NotNullWhen(true)] out Token? result)
        {
            result = null;

            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            foreach (var pattern in _patterns)
            {
                if (pattern.TryMatch(text, out result))
                {
                    return true;
                }
            }
            return false;
        }

        private class ScannerRecognizer
        {
            private readonly TokenType _tokenType;
            private readonly Regex _regex;

            public ScannerRecognizer(TokenType tokenType)
            {
                _tokenType = tokenType;
                // IgnoreCase lets "-NAME <String>" match as readily as lower case.
                _regex = new Regex(_tokenType.Pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled);
            }

            public bool TryMatch(string text, [NotNullWhen(true)] out Token? result)
            {
                var match = _regex.Match(text);
                if (match != default && match.Success && match.Groups != null && match.Groups.Count > 0)
                {
                    var newText = match.Groups[1].Value;
                    // Length is taken from the whole match so Format can cut exactly the consumed
                    // characters.
                    result = new Token(newText, match.Length, _tokenType.IsOutput);
                    return true;
                }
                result = null;
                return false;
            }
        }
        private class Token
        {
            public Token(string text, int length, bool isOutputToken)
            {
                IsOutputToken = isOutputToken;
                Length = length;
                Text = text;
            }

            public bool IsOutputToken { get; }
            public int Length { get; }
            public string Text { get; }
        }
        private class TokenType
        {
            public TokenType(string name, string pattern, bool isOutput)
            {
                Name = name;
                Pattern = pattern;
                IsOutput = isOutput;
            }

            public bool IsOutput { get; }

            public string Name { get; }

            public string Pattern { get; }
        }
    }
}
