namespace Evmeto.RunbookStudio.Controls
{
    using FluentValidation.Results;
    using ValidationResult = FluentValidation.Results.ValidationResult;
    using Evmeto.RunbookStudio.ViewModels;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The field control.
    /// </summary>
    public abstract class FieldControl : UserControl, IHasValidationResult
    {
        /// <summary>
        /// The property dependency property.
        /// </summary>
        public static readonly DependencyProperty PropertyNameProperty = DependencyProperty.Register(
            nameof(PropertyName),
            typeof(string),
            typeof(FieldControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Inherits, OnPropertyNameChanged));

        /// <summary>
        /// The validation result dependency property.
        /// </summary>
        public static readonly DependencyProperty ValidationResultProperty = DependencyProperty.Register(
            nameof(ValidationResult),
            typeof(ValidationResult),
            typeof(FieldControl),
            new FrameworkPropertyMetadata(new ValidationResult(), OnValidationResultChanged));



        /// <summary>
        /// The is required dependency property.
        /// </summary>
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register(
            nameof(IsRequired),
            typeof(bool),
            typeof(FieldControl),
            new PropertyMetadata(false, OnIsRequiredChanged));

        /// <summary>
        /// The caption property.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            nameof(Label),
            typeof(string),
            typeof(FieldControl),
            new PropertyMetadata(string.Empty, OnLabelChanged));

        /// <summary>
        /// The help text property.
        /// </summary>
        public static readonly DependencyProperty HelpTextProperty = DependencyProperty.Register(
            nameof(HelpText),
            typeof(string),
            typeof(FieldControl),
            new PropertyMetadata(string.Empty, OnHelpTextChanged));


        /// <summary>
        /// Gets or sets the help text.
        /// </summary>
        public string HelpText
        {
            // Change hooks fire only when the value differs. Assigning string.Empty to a fresh
            // control calls no OnHelpTextChanged; assigning null does, with newValue null.
            get { return (string)this.GetValue(HelpTextProperty); }
            set { this.SetValue(HelpTextProperty, value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is required.
        /// </summary>
        public bool IsRequired
        {
            // Defaults to false, so derived controls see OnIsRequiredChanged only once a binding
            // or setter makes it true.
            get { return (bool)this.GetValue(IsRequiredProperty); }
            set { this.SetValue(IsRequiredProperty, value); }
        }

        /// <summary>
        /// Gets or sets the caption.
        /// </summary>
        public string Label
        {
            // Same rule as HelpText: the default is string.Empty, and OnLabelChanged runs only on
            // a real change, null included.
            get { return (string)this.GetValue(LabelProperty); }
            set { this.SetValue(LabelProperty, value); }
        }

        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        public string PropertyName
        {
            // Registered with Inherits, so the value flows down the element tree. A FieldControl
            // nested inside another takes the outer PropertyName unless it sets its own, and
            // OnPropertyNameChanged runs for the inherited value too.
            get { return (string)this.GetValue(PropertyNameProperty); }
            // A local value set here overrides what this control inherited and becomes the value
            // its descendants inherit.
            set { this.SetValue(PropertyNameProperty, value); }
        }

        /// <summary>
        /// Gets or sets the validation result.
        /// </summary>
        public ValidationResult ValidationResult
        {
            // The default is one ValidationResult instance held in the metadata, shared by every
            // FieldControl not given its own, and it holds no errors. A new instance with the same
            // errors still counts as a change, since the comparison is by reference.
            get { return (ValidationResult)this.GetValue(ValidationResultProperty); }
            // Null is accepted and reaches OnValidationResultChanged as newValue.
            set { this.SetValue(ValidationResultProperty, value); }
        }

        /// <summary>
        /// Lists and debug views show a field by its Label; this returns null when Label has been
        /// set to null.
        /// </summary>
        public override string ToString()
        {
            return Label;
        }
        /// <summary>
        /// Called when [help text changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnHelpTextChanged(string oldValue, string newValue)
        {
        }


        /// <summary>
        /// Called when [is required changed].
        /// </summary>
        /// <param name="oldValue">if set to <c>true</c> [old value].</param>
        /// <param name="newValue">if set to <c>true</c> [new value].</param>
        protected virtual void OnIsRequiredChanged(bool oldValue, bool newValue)
        {
        }

        /// <summary>
        /// Called when [label changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnLabelChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Called when [property name changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnPropertyNameChanged(string oldValue, string newValue)
        {
        }

        /// <summary>
        /// Called when [validation result changed].
        /// </summary>
        /// <param name="oldValue">The old value.</param>
        /// <param name="newValue">The new value.</param>
        protected virtual void OnValidationResultChanged(ValidationResult oldValue, ValidationResult newValue)
        {
        }



        /// <summary>
        /// Called when [help text changed].
        /// </summary>
        /// <param name="d">The object.</param>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnHelpTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnHelpTextChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Called when [is required changed].
        /// </summary>
        /// <param name="d">The <see cref="T:System.Windows.DependencyObject" />.</param>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnIsRequiredChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnIsRequiredChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Called when [label changed].
        /// </summary>
        /// <param name="d">The object.</param>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnLabelChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Called when [property name changed].
        /// </summary>
        /// <param name="d">The object.</param>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnPropertyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnPropertyNameChanged((string)e.OldValue, (string)e.NewValue);
        }

        /// <summary>
        /// Called when [validation result changed].
        /// </summary>
        /// <param name="d">The object.</param>
        /// <param name="e">The <see cref="T:System.Windows.DependencyPropertyChangedEventArgs" /> instance containing the event data.</param>
        private static void OnValidationResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FieldControl)?.OnValidationResultChanged((ValidationResult)e.OldValue, (ValidationResult)e.NewValue);
        }

    }
}
