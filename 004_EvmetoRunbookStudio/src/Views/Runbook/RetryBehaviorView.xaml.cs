using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public abstract class RetryBehaviorViewBase : ReactiveUserControl<RetryBehaviorViewModel>;

/// <summary>
/// The retry loop of an activity's task screen: the switch, the exit condition (typed, or built in
/// the ExitConditionBuilder dialog), the RetryData snippets and the delay between attempts.
/// </summary>
public partial class RetryBehaviorView
{
    public RetryBehaviorView()
    {
        InitializeComponent();
        DataContextChanged += (_, e) => ViewModel = e.NewValue as RetryBehaviorViewModel;
        this.WhenActivated(d =>
        {
            // DataContext follows the view model, so the snippet buttons' XAML bindings reach it.
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            d(this.Bind(ViewModel, vm => vm.IsLoopEnabled, v => v.LoopEnabledSwitch.IsChecked));
            d(this.Bind(ViewModel, vm => vm.CodeCondition, v => v.CodeConditionText.Text));
            // A built condition is edited in the builder only.
            d(this.OneWayBind(ViewModel, vm => vm.IsGraphicalCondition, v => v.CodeConditionText.IsReadOnly));
            d(this.BindCommand(ViewModel, vm => vm.ShowConditionBuilder, v => v.ConditionBuilderButton));
            d(this.BindCommand(ViewModel, vm => vm.Reset, v => v.ResetButton));
            d(this.Bind(ViewModel, vm => vm.LoopDelayAmount, v => v.LoopDelayAmountText.Text));
            d(this.Bind(ViewModel, vm => vm.LoopDelayUnits, v => v.LoopDelayUnitsBox.SelectedItem));
        });
    }
}
