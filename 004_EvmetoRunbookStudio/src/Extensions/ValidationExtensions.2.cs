/*
 * Extension helpers over FluentValidation that add failures with Error or Warning severity and an
 * optional CustomState, then read, filter and combine results. Most lookups treat a failure as
 * belonging to a property in three cases: its PropertyName equals the name, or it ends with "."
 * plus the name, or its CustomState equals the name. A failure added with an explicit property
 * name or state can therefore be found later by ForProperty, GetErrors or WithState.
 * ValidateProperty and ValidatePropertyAsync match by exact name only.
 */
using EnsureThat;
using FluentValidation;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Shared.Extensions;

namespace Evmeto.RunbookStudio.Extensions;

/// <summary>
/// Provides extension methods for validation logic.
/// </summary>
public static class ValidationExtensions
{
    /// <summary>
    /// Returns the same list, so calls can be chained.
    /// </summary>
    public static IList<ValidationFailure> Add(this IList<ValidationFailure> list,
                                               string propertyName,
                                               string message)
    {
        Ensure.Any.IsNotNull(list);

        list.Add(new ValidationFailure(propertyName, message));

        return list;
    }

    /// <summary>
    /// The empty property name marks a failure on the whole object. CustomState lets the lookups
    /// below still tie it to a property or group.
    /// </summary>
    public static void AddError<T>(this ValidationContext<T> context, string message, object customState = null)
    {
        Ensure.Any.IsNotNull(context);

        ValidationFailure failure = new ValidationFailure(string.Empty, message)
        {
            Severity = Severity.Error,
            CustomState = customState
        };

        context.AddFailure(failure);
    }

    public static void AddError<T>(this ValidationContext<T> context, string propertyName, string message, object customState = null)
    {
        Ensure.Any.IsNotNull(context);

        ValidationFailure failure = new ValidationFailure(propertyName, message)
        {
            Severity = Severity.Error,
            CustomState = customState
        };

        context.AddFailure(failure);
    }

    public static void AddWarning<T>(this ValidationContext<T> context, string property, string message, object customState = null)
    {
        Ensure.Any.IsNotNull(context);

        ValidationFailure failure = new ValidationFailure(property, message)
        {
            Severity = Severity.Warning,
            CustomState = customState
        };

        context.AddFailure(failure);
    }

    public static void AddWarning<T>(this ValidationContext<T> context, string message, object customState = null)
    {
        Ensure.Any.IsNotNull(context);

        ValidationFailure failure = new ValidationFailure(string.Empty, message)
        {
            Severity = Severity.Warning,
            CustomState = customState
        };

        context.AddFailure(failure);
    }

    /// <summary>
    /// Joins every failure, warnings included, one per line. A null result or a result with no
    /// failures gives an empty string.
    /// </summary>
    public static string ErrorMessages(this ValidationResult validationResult)
    {
        if (validationResult is not null && validationResult.Errors.Any())
        {
            return string.Join(Environment.NewLine, validationResult.Errors);
        }

        return string.Empty;
    }

    /// <summary>
    /// Unlike the overload above, this one throws when the result is null. It returns an empty
    /// string when no failure matches the property.
    /// </summary>
    public static string ErrorMessages(this ValidationResult validationResult, string propertyName)
    {
        ArgumentNullException.ThrowIfNull(validationResult);

        return string.Join(Environment.NewLine, validationResult.GetErrors(propertyName));
    }

    public static string FirstErrorMessagesOrDefault(this ValidationResult validationResult)
    {
        if (validationResult is null || validationResult.IsValid)
        {
            return string.Empty;
        }

        return validationResult.Errors.FirstOrDefault()?.ErrorMessage ?? string.Empty;
    }

    /// <summary>
    /// The result keeps a failure if any one rule matches. For example, with properties {"Name"}, a
    /// failure at "Settings.Name" is kept through the suffix rule, and so is one whose CustomState
    /// is "Name".
    /// </summary>
    public static ValidationResult ForProperties(this ValidationResult source, ICollection<string> properties)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(properties);

        return new ValidationResult(
            source.Errors.Where(error => properties.Contains<object>(error.CustomState) ||
                                         properties.Contains(error.PropertyName, StringComparer.Ordinal) ||
                                         properties.Any(property => error.PropertyName.EndsWith('.' + property, StringComparison.Ordinal))));
    }

    /// <summary>
    /// Keeps failures for one name, using the same three rules as ForProperties. The source result
    /// is left unchanged.
    /// </summary>
    public static ValidationResult ForProperty(this ValidationResult source, string propertyName)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(propertyName);

        return new ValidationResult(
            source.Errors.Where(x => x.PropertyName.Equals(propertyName, StringComparison.Ordinal) ||
                                     x.PropertyName?.EndsWith('.' + propertyName, StringComparison.Ordinal) == true ||
                                     x.CustomState?.Equals(propertyName) == true));
    }

    /// <summary>
    /// The sequence is lazy, so it reflects the result's Errors when it is enumerated. A null
    /// result or a null or empty name gives an empty sequence.
    /// </summary>
    public static IEnumerable<string> GetErrors(this ValidationResult validationResult, string propertyName)
    {
        if (validationResult is null || propertyName.IsNullOrEmpty())
        {
            return [];
        }

        return validationResult.Errors.Where(x => x.PropertyName == propertyName ||
                                                  x.PropertyName.EndsWith('.' + propertyName, StringComparison.Ordinal) ||
                                                  x.CustomState?.Equals(propertyName) == true)
                                     .Select(x => x.ErrorMessage);
    }

    public static bool IsError(this ValidationFailure source)
    {
        ArgumentNullException.ThrowIfNull(source);

        return source.Severity == Severity.Error;
    }

    /// <summary>
    /// True when no failure matches the name. It relies on ErrorMessages, so a null result throws.
    /// </summary>
    public static bool IsValid(this ValidationResult validationResult, string propertyName)
    {
        return validationResult.ErrorMessages(propertyName).IsNullOrEmpty();
    }

    public static bool IsWarning(this ValidationFailure value)
    {
        ArgumentNullException.ThrowIfNull(value);

        return value.Severity == Severity.Warning;
    }

    /// <summary>
    /// Builds a new result and leaves both inputs untouched. Failures found in both are kept twice.
    /// </summary>
    public static ValidationResult Merge(this ValidationResult source, ValidationResult other)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(other);

        return new ValidationResult(source.Errors.Concat(other.Errors));
    }

    /// <summary>
    /// A null sequence gives an empty result with no failures.
    /// </summary>
    public static ValidationResult Merge(this IEnumerable<ValidationResult> items)
    {
        return new ValidationResult(items?.SelectMany(x => x.Errors) ?? []);
    }

    /// <summary>
    /// Runs the whole validator and keeps only failures whose PropertyName exactly equals the name,
    /// so nested paths like "Parent.Name" are dropped. A null validator or target, or an empty
    /// name, returns an empty result without validating.
    /// </summary>
    public static ValidationResult ValidateProperty<T>(this IValidator<T> validator, T target, string propertyName) where T : class
    {
        if (validator is null || target is null || propertyName.IsNullOrEmpty())
        {
            return new();
        }

        ValidationResult validationResult = validator.Validate(target);

        return new ValidationResult(validationResult.Errors.Where(x => x.PropertyName == propertyName));
    }

    public static async Task<ValidationResult> ValidatePropertyAsync<T>(this IValidator<T> validator, T target, string propertyName) where T : class
    {
        if (validator is null || target is null || propertyName.IsNullOrEmpty())
        {
            return new();
        }

        ValidationResult validationResult = await validator.ValidateAsync(target);

        return new ValidationResult(validationResult.Errors.Where(x => x.PropertyName == propertyName));
    }

    /// <summary>
    /// CustomState is compared with == on object, which is reference equality. Two separately boxed
    /// ints with the value 5 do not match. An empty result is returned when nothing matches.
    /// </summary>
    public static ValidationResult WithState(this ValidationResult source, object state)
    {
        ArgumentNullException.ThrowIfNull(source);

        List<ValidationFailure> found = source.Errors?.Where(x => x.CustomState == state).ToList() ?? [];

        if (!found.Any())
        {
            return new();
        }

        return new ValidationResult(found);
    }
}
