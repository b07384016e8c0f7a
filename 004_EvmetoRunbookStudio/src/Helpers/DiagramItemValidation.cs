/*
 * Attaches a FluentValidation result to a WPF element and shows its error messages as the
 * element's tooltip. Setting the attached property fires OnValidationResultChanged, which sets the
 * messages or clears the tooltip when there are none.
 */
using EnsureThat;
using FluentValidation.Results;
using Evmeto.RunbookStudio.Extensions;
using System.Windows;

namespace Evmeto.RunbookStudio.Helpers;

public static class DiagramItemValidation
{
    /// <summary>
    /// The default is a single empty ValidationResult instance, shared by every element that has
    /// not set its own.
    /// </summary>
    public static readonly DependencyProperty ValidationResultProperty =
        DependencyProperty.RegisterAttached(
            "ValidationResult",
            typeof(ValidationResult),
            typeof(DiagramItemValidation),
            new PropertyMetadata(new ValidationResult(), OnValidationResultChanged));

    public static ValidationResult GetValidationResult(FrameworkElement target)
    {
        Ensure.Any.IsNotNull(target, nameof(target));
        return (ValidationResult)target.GetValue(ValidationResultProperty);
    }

    public static void OnValidationResultChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
        if (sender is not FrameworkElement element)
        {
            return;
        }
            
        // A null new value is ignored, so clearing the property leaves the last tooltip in place.
        if (args.NewValue is not ValidationResult validationResult)
        {
            return;
        }

        var message = validationResult.ErrorMessages();
        // An empty message sets the tooltip to null, so no blank tooltip appears.
        element.ToolTip = string.IsNullOrEmpty(message) ? null : message;
    }

    public static void SetValidationResult(FrameworkElement target, ValidationResult value)
    {
        Ensure.Any.IsNotNull(target, nameof(target));
        target.SetValue(ValidationResultProperty, value);
    }
}
