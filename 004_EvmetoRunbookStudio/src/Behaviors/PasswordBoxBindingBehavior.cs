using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Evmeto.RunbookStudio.Shared.Extensions;
using Microsoft.Xaml.Behaviors;

namespace Evmeto.RunbookStudio.Behaviors;

/// <summary>
/// Behavior for accessing the contents of an unmasked <see cref="PasswordBox"/>.
/// </summary>
/// <remarks>
/// Per good  security behavior, <see cref="PasswordBox"/> is designed to for security
/// and does not expose its contents as a normal string. Instead it surface the value as a 
/// <see cref="SecureString"/>.
/// </remarks>
public class PasswordBoxBindingBehavior : Behavior<PasswordBox>
{
    /// <summary>
    /// Backing store for the Secure String Password, to allow visibility when binding.
    /// </summary>
    public static readonly DependencyProperty PasswordProperty =
        DependencyProperty.Register("Password", typeof(SecureString), typeof(PasswordBoxBindingBehavior), new(default(string)));

    /// <summary>
    /// Gets or sets the value of the unmasked password.
    /// </summary>
    public SecureString Password { get => (SecureString)GetValue(PasswordProperty); set => SetValue(PasswordProperty, value); }

    /// <summary>
    /// Overriden event method to hook up additional event handlers when attaching to a target object.
    /// </summary>
    protected override void OnAttached()
    {
        AssociatedObject.PasswordChanged += OnPasswordBoxValueChanged;
    }

    private void OnPasswordBoxValueChanged(object sender, RoutedEventArgs e)
    {
        // Writes the password straight to the bound source property instead of going through the
        // binding. If Password has no binding, nothing is written.
        var bindingExpression = BindingOperations.GetBindingExpression(this, PasswordProperty);
        // Only a single-segment path such as "Password" names a property on the data item; a
        // dotted path finds none and the value is dropped.
        var property = bindingExpression?.DataItem.GetTypeSafe().GetProperty(bindingExpression.ParentBinding.Path.Path);
        // The source receives the box's SecurePassword again on every change.
        property?.SetValue(bindingExpression?.DataItem, AssociatedObject.SecurePassword, null);
    }
}
