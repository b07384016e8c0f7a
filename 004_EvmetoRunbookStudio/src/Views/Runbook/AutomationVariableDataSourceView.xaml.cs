/*
 * Binds a variable-name picker for a data source to its view model. The view model's Variables
 * populate the list, and VariableName is bound both ways to the control's text. DataContext
 * changes feed a dependency-property ViewModel, which IViewFor's untyped member also reads and
 * writes.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class AutomationVariableDataSourceView : IViewFor<AutomationVariableDataSourceViewModel>
{
    /// <summary>
    /// Stores the view model as a dependency property, so WPF and ReactiveUI can observe when it
    /// changes.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(AutomationVariableDataSourceViewModel), typeof(AutomationVariableDataSourceView));

    public AutomationVariableDataSourceView()
    {
        InitializeComponent();

        DataContextChanged += (_, e) => ViewModel = e.NewValue as AutomationVariableDataSourceViewModel;

        // Each binding is passed to d, so it is disposed when the view deactivates.
        this.WhenActivated(d =>
        {
            d(this.BindValidation(ViewModel, v => v.VariableName, nameof(ViewModel.VariableName)));
            d(this.OneWayBind(ViewModel, vm => vm.Variables, v => v.VariableName.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.VariableName, v => v.VariableName.Text));
        });
    }

    object? IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (AutomationVariableDataSourceViewModel?)value;
    }

    public AutomationVariableDataSourceViewModel? ViewModel
    {
        get => (AutomationVariableDataSourceViewModel?)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }
}
