/*
 * Turns each kind of data source into PowerShell expression text by visiting it. Subclasses supply
 * only the formatting of constant values. Asset sources become Get-Automation cmdlet calls with
 * single-quoted names, activity outputs index $ActivityOutput, and runbook parameters become
 * variables. Null and retry sources yield empty text.
 */
using System.Diagnostics.Contracts;
using System.Text;
using static EnsureThat.Ensure;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.Services;

/// <summary>
/// Generates PowerShell to load values at runtime from data sources
/// </summary>
public abstract class DataSourceFormatterBase : IDataSourceVisitor<string>
{
    /// <inheritdoc />
    [Pure]
    public abstract string Visit( ConstantValueDataSource dataSource );

    /// <inheritdoc />
    [Pure]
    public string Visit( ActivityOutputDataSource dataSource )
    {
        Any.IsNotNull( dataSource, nameof( dataSource ) );

        // For ActivityName "Get VM" with no path, the result is $ActivityOutput['Get VM']; a
        // non-empty path is appended after a dot.
        var builder = new StringBuilder( "$ActivityOutput[" );

        var quotedActivityName = FormatSingleQuoteString(dataSource.ActivityName);
        builder.Append( quotedActivityName );
        builder.Append( ']' );

        if( dataSource.Path.IsNullOrEmpty() )
        {
            return builder.ToString();
        }

        var propertyPath = dataSource.Path.FormatPropertyPath();
        builder.Append( '.' );
        builder.Append( propertyPath );

        return builder.ToString();
    }

    [Pure]
    public string Visit( CertificateAssetDataSource dataSource )
    {
        Any.IsNotNull( dataSource, nameof( dataSource ) );

        // Single quotes are doubled, which is how PowerShell escapes them in single-quoted
        // strings, so O'Neil becomes 'O''Neil'. A null name produces -Name ''.
        return $"(Get-AutomationCertificate -Name '{dataSource.CertificateName?.Replace( "'", "''" )}')";
    }

    /// <inheritdoc />
    [Pure]
    public string Visit( ConnectionAssetDataSource dataSource )
    {
        Any.IsNotNull( dataSource, nameof( dataSource ) );

        return $"(Get-AutomationConnection -Name '{dataSource.ConnectionName?.Replace( "'", "''" )}')";
    }

    /// <inheritdoc />
    [Pure]
    public string Visit( CredentialAssetDataSource dataSource )
    {
        Any.IsNotNull( dataSource, nameof( dataSource ) );

        return $"(Get-AutomationPSCredential -Name '{dataSource.CredentialName?.Replace( "'", "''" )}')";
    }

    /// <inheritdoc />
    [Pure]
    public string Visit( EmptyStringConstantValueDataSource dataSource )
    {
        Any.IsNotNull( dataSource, nameof( dataSource ) );

        return "''";
    }

    /// <inheritdoc />
    [Pure]
    public string Visit( NullConstantValueDataSource dataSource )
    {
        Any.IsNotNull( dataSource, nameof( dataSource ) );

        return "$null";
    }

    /// <inheritdoc />
    [Pure]
    public string Visit( RunbookParameterDataSource dataSource )
    {
        Any.IsNotNull( dataSource, nameof( dataSource ) );

        // The parameter name is inserted without escaping, so ParameterName "Server" yields
        // $Server.
        return $"${dataSource.ParameterName}";
    }

    /// <inheritdoc />
    [Pure]
    public string Visit( PowerShellExpressionDataSource dataSource )
    {
        Any.IsNotNull( dataSource, nameof( dataSource ) );

        // Text without whitespace, such as $x.Count, is returned as is. Multi-line text is wrapped
        // as (&{...}) so its statements run as a script block. Text starting with @, such as @(1,
        // 2), is kept unchanged. Anything else is parenthesized, so "1 + 2" becomes (1 + 2). Only
        // the platform's Environment.NewLine sequence counts as a line break.
        var expression = dataSource.Expression.Trim();
        if( !expression.ContainsWhiteSpace() )
        {
            return expression;
        }

        if( expression.Contains( Environment.NewLine ) )
        {
            return $"(&{{{expression}}})";
        }

        if( expression.StartsWith( "@", StringComparison.Ordinal ) )
        {
            return expression;
        }

        return $"({expression})";
    }

    /// <inheritdoc />
    [Pure]
    public string Visit( VariableAssetDataSource dataSource )
    {
        Any.IsNotNull( dataSource, nameof( dataSource ) );

        return $"(Get-AutomationVariable -Name '{dataSource.VariableName?.Replace( "'", "''" )}')";
    }

    /// <inheritdoc />
    [Pure]
    public string Visit(NullDataSource dataSource)
    {
        // Produces empty text rather than $null, and performs no null check on the source.
        return string.Empty;
    }

    /// <inheritdoc />
    [Pure]
    public string Visit(RetryDataDataSource dataSource)
    {
        return string.Empty;
    }

    [Pure]
    private static string FormatSingleQuoteString( string value )
    {
        // Wraps the value in single quotes after doubling any embedded quotes; the value must not
        // be null.
        var escapedValue = value.Replace("'", "''");
        return "'" + escapedValue + "'";
    }
}
