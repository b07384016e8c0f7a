/*
 * Shows a FluentValidation result's errors inside a templated content wrapper. The
 * ValidationResult dependency property triggers the change callback, and template application also
 * rebinds, so both routes bind the template's error list one-way to the result's Errors. Binding
 * happens whichever arrives last.
 */
using FluentValidation.Results;
using ValidationResult = FluentValidation.Results.ValidationResult;
using Evmeto.RunbookStudio.ViewModels;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Evmeto.RunbookStudio.Controls
{
    public class ValidationDecorator : ContentControl, IHasValidationResult
    {
        public ValidationDecorator()
        {
            // Keeps the wrapper out of the Tab order so focus goes to the wrapped content.
            IsTabStop = false;
        }

        [Bindable(true)]
        [Description("Gets or sets the validation result.")]
        [Category("ValidationDecorator")]
        public ValidationResult ValidationResult
        {
            get { return (ValidationResult)GetValue(ValidationResultProperty); }
            set { SetValue(ValidationResultProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Changes made before the template exists find no part, so the current result is bound
            // here.
            SetValidationResult(this, ValidationResult);
        }

        private static void SetValidationResult(ValidationDecorator decorator, ValidationResult validationResult)
        {
            // A template without an ItemsControl named PART_ErrorMessages simply shows no errors.
            if (decorator.GetTemplateChild("PART_ErrorMessages") is not ItemsControl errorOutput)
            {
                return;
            }

            // The Path set below replaces the constructor's path, so the binding reads Errors.
            var binding = new Binding("PART_ErrorMessages")
            {
                Source = validationResult,
                Path = new PropertyPath(nameof(ValidationResult.Errors)),
                Mode = BindingMode.OneWay,
            };

            // Rebinding replaces the earlier binding, so only the newest result is listed.
            BindingOperations.SetBinding(errorOutput, ItemsControl.ItemsSourceProperty, binding);
        }

        public static readonly DependencyProperty ValidationResultProperty =
            DependencyProperty.Register("ValidationResult", typeof(ValidationResult), typeof(ValidationDecorator), new PropertyMetadata(new ValidationResult(), ValidationChanged));


        /// <summary>
        /// Registered in the property metadata and called whenever ValidationResult changes.
        /// </summary>
        private static void ValidationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ValidationDecorator decorator)
            {
                SetValidationResult(decorator, (ValidationResult)e.NewValue);
            }
        }
    }
}
