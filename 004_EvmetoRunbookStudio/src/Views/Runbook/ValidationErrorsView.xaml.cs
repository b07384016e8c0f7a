/*
 * Window that lists validation issues, with checkboxes to show errors and warnings, a count of
 * each, and a Continue button. The view model is supplied from outside through ViewModel and
 * copied into DataContext while the window is active. The dialog result is bound in both
 * directions.
 */
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ValidationErrorsView
    : Window, IViewFor<ValidationErrorsViewModel>
{
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register(nameof(ViewModel), typeof(ValidationErrorsViewModel), typeof(ValidationErrorsView));

    public ValidationErrorsView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.OneWayBind(ViewModel!, vm => vm.Issues, view => view.SmartConnections.DataSource));
            // The two checkboxes are two-way bound, so toggling them updates the view model's
            // ShowErrors and ShowWarnings flags, while the issues and counts bound below flow only
            // from view model to view.
            d(this.Bind(ViewModel!, vm => vm.ShowErrors, view => view.ShowErrors.IsChecked));
            d(this.Bind(ViewModel!, vm => vm.ShowWarnings, view => view.ShowWarnings.IsChecked));
            d(this.OneWayBind(ViewModel!, viewModel => viewModel.ErrorCount, view => view.ErrorCount.Text));
            d(this.OneWayBind(ViewModel!, viewModel => viewModel.WarningCount, view => view.WarningCount.Text));
            d(this.OneWayBind(ViewModel!, viewModel => viewModel.Continue, view => view.Continue.Command));
            // Because this is a Window, the view model setting DialogResult closes the window,
            // which WPF allows only when the window was opened with ShowDialog.
            d(this.Bind(ViewModel!, vm => vm.DialogResult, view => view.DialogResult));
        });
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (ValidationErrorsViewModel?)value;
    }

    public ValidationErrorsViewModel? ViewModel
    {
        get => (ValidationErrorsViewModel)this.GetValue(ViewModelProperty);
        set => this.SetValue(ViewModelProperty, value);
    }
}
