/*
 * Binds a secure connection-field view model onto the nested Field control while the view is
 * active. Help text, name (shown as the label), required flag and validation result flow one way
 * from the view model. Each binding is handed to the activation callback so it is released on
 * deactivation.
 */
using System.Reactive.Disposables;

using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for SecureSmartConnectionFieldView.xaml
/// </summary>
public partial class SecureSmartConnectionFieldView
{
    public SecureSmartConnectionFieldView()
    {
        InitializeComponent();

        this.WhenActivated(
            d =>
            {
                d(this.OneWayBind(ViewModel, vm => vm.HelpText, v => v.Field.HelpText));
                d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.Field.Label));
                d(this.OneWayBind(ViewModel, vm => vm.IsRequired, v => v.Field.IsRequired));
                d(this.OneWayBind(ViewModel, x => x.ValidationResult, v => v.Field.ValidationResult));
                // Password is the only two-way binding, so text typed into the field reaches the
                // view model.
                d(this.Bind(ViewModel, x => x.Password, v => v.Field.Password));
            });
    }
}
