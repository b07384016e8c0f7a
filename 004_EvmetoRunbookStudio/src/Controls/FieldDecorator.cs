namespace Evmeto.RunbookStudio.Controls
{
    using FluentValidation.Results;
    using ValidationResult = FluentValidation.Results.ValidationResult;
    using Evmeto.RunbookStudio.ViewModels;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The field decorator.
    /// </summary>
    public class FieldDecorator : ContentControl, IHasValidationResult
    {
        /// <summary>
        /// Template part names. If a template omits a part or uses another element type, the
        /// matching update is skipped silently. PART_HelpText must be a Label, PART_IsRequired any
        /// UIElement, PART_ValidationDecorator a ValidationDecorator.
        /// </summary>
        private const string HelpTextName = "PART_HelpText";
        private const string ValidationDecoratorName = "PART_ValidationDecorator";
        private const string IsRequiredName = "PART_IsRequired";

        /// <summary>
        /// The caption.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label),
            typeof(string),
            typeof(FieldDecorator),
            new PropertyMetadata(string.Empty, LabelChanged));

        /// <summary>
        /// The help text.
        /// </summary>
        public static readonly DependencyProperty HelpTextProperty = DependencyProperty.Register(
            nameof(HelpText),
            typeof(string),
            typeof(FieldDecorator),
            new PropertyMetadata(string.Empty, HelpTextChanged));

        /// <summary>
        /// The is required.
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register(
            nameof(IsRequired),
            typeof(bool),
            typeof(FieldDecorator),
            new PropertyMetadata(false, OnIsRequiredChanged));

        /// <summary>
        /// The validation result dependency property.
        /// </summary>
        public static readonly DependencyProperty ValidationResultProperty = DependencyProperty.Register(
            nameof(ValidationResult),
            typeof(ValidationResult),
            typeof(FieldDecorator),
            new PropertyMetadata(new ValidationResult(), OnValidationResultChanged));


        /// <summary>
        /// Initializes a new instance of the <see cref="T:Evmeto.RunbookStudio.Controls.FieldDecorator" /> class.
        /// </summary>
        public FieldDecorator()
        {
            // Keyboard focus passes over the wrapper and lands on the input it contains.
            IsTabStop = false;
        }

        /// <summary>
        /// Gets or sets the help text.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public string HelpText
        {
            get { return (string)GetValue(HelpTextProperty); }
            set { SetValue(HelpTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is required.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the validation result.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        [System.ComponentModel.Category("FieldDecorator")]
        [System.ComponentModel.Description("Gets or sets the validation result.")]
        public ValidationResult ValidationResult
        {
            get { return (ValidationResult)GetValue(ValidationResultProperty); }
            set { SetValue(ValidationResultProperty, value); }
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The change callbacks could not reach parts that did not exist yet, so all three
            // values are pushed here once the parts can be found. Label has no part and is not
            // pushed.
            SetHelpText(this, HelpText);
            SetIsRequired(this, IsRequired);
            SetValidationResult(this, ValidationResult);
        }

        /// <summary>
        /// Called when [help text changed].
        /// </summary>
        /// <param name="d">The d.</param>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void HelpTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Template can be set before its parts are instantiated; FindName then finds nothing,
            // and OnApplyTemplate pushes the value later.
            if (d is FieldDecorator field && field.Template != null)
            {
                SetHelpText(field, (string)e.NewValue);
            }
        }

        /// <summary>
        /// Called when [label changed].
        /// </summary>
        /// <param name="d">The <see cref="T:System.Windows.DependencyObject" />.</param>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void LabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called when [is required changed].
        /// </summary>
        /// <param name="d">The <see cref="T:System.Windows.DependencyObject" />.</param>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnIsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FieldDecorator field && field.Template != null && e.NewValue is bool value)
            {
                // Same guard as HelpTextChanged; before the template exists, OnApplyTemplate
                // supplies the value.
                SetIsRequired(field, value);
            }
        }

        /// <summary>
        /// Called when [validation result changed].
        /// </summary>
        /// <param name="d">The <see cref="T:System.Windows.DependencyObject" />.</param>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnValidationResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FieldDecorator field && field.Template != null)
            {
                // Forwarded as is, null included.
                SetValidationResult(field, (ValidationResult)e.NewValue);
            }
        }

        /// <summary>
        /// Sets the help text.
        /// </summary>
        /// <param name="fieldDecorator">The field decorator.</param>
        /// <param name="value">The value.</param>
        private static void SetHelpText(FieldDecorator fieldDecorator, string value)
        {
            // Searching with this control as templated parent finds the part in this control's own
            // template instance, not in other decorators sharing the template.
            if (fieldDecorator.Template?.FindName(HelpTextName, fieldDecorator) is Label helpText)
            {
                // Null becomes string.Empty, so the tooltip is never left holding null.
                helpText.ToolTip = value ?? string.Empty;
                // Null or empty help text hides the part instead of showing an icon with a blank
                // tooltip.
                helpText.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        /// <summary>
        /// Sets the is required.
        /// </summary>
        /// <param name="fieldDecorator">The field decorator.</param>
        /// <param name="isRequired">if set to <c>true</c> [is required].</param>
        private static void SetIsRequired(FieldDecorator fieldDecorator, bool isRequired)
        {
            if (fieldDecorator.Template?.FindName(IsRequiredName, fieldDecorator) is UIElement isRequiredElement)
            {
                // Collapsed rather than Hidden, so a field that is not required reserves no space
                // for the marker.
                isRequiredElement.Visibility = isRequired ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sets the validation result.
        /// </summary>
        /// <param name="fieldDecorator">The field decorator.</param>
        /// <param name="validationResult">The validation result.</param>
        private static void SetValidationResult(FieldDecorator fieldDecorator, ValidationResult validationResult)
        {
            // Only the decorator's ValidationResult is set here; showing the errors is left to
            // that control.
            if (fieldDecorator.Template?.FindName(ValidationDecoratorName, fieldDecorator) is ValidationDecorator validationDecorator)
            {
                validationDecorator.ValidationResult = validationResult;
            }
        }
    }
}
