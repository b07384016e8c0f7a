/*
 * Binds a credential-name picker for a data source. Its items come from the view model's
 * Credentials, and its text is bound both ways to CredentialName. The typed ViewModel lives in a
 * dependency property that is set whenever DataContext changes. IViewFor's untyped ViewModel reads
 * and writes the same property.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class AutomationCredentialDataSourceView : IViewFor<AutomationCredentialDataSourceViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(AutomationCredentialDataSourceViewModel), typeof(AutomationCredentialDataSourceView));

    public AutomationCredentialDataSourceView()
    {
        InitializeComponent();

        DataContextChanged += (sender, e) => ViewModel = e.NewValue as AutomationCredentialDataSourceViewModel;

        this.WhenActivated(d =>
        {
            // nameof only yields the string "CredentialName", so ViewModel may still be null here.
            d(this.BindValidation(ViewModel, v => v.CredentialName, nameof(ViewModel.CredentialName)));

            d(this.OneWayBind(ViewModel, vm => vm.Credentials, v => v.CredentialName.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.CredentialName, v => v.CredentialName.Text));
        });
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        // This explicit cast throws for a non-matching object. A null value passes through.
        set => ViewModel = (AutomationCredentialDataSourceViewModel?)value;
    }

    public AutomationCredentialDataSourceViewModel? ViewModel
    {
        get => (AutomationCredentialDataSourceViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
}
