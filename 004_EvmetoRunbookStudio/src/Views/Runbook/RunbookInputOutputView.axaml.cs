/*
 * Connects the runbook inputs and outputs editor to its view model. While the view is active it
 * binds both lists, each list's empty-state placeholder, the two add buttons and the selected
 * items. Keyboard and mouse handlers run commands on the selected entry. The view model follows
 * the DataContext and the DataContext follows the view model, so either can be set first. On
 * deactivation, empty or duplicate output types are cleaned up.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class RunbookInputOutputView : UserControl, IViewFor<RunbookInputOutputViewModel>
{
    /// <summary>
    /// Backs ViewModel as a dependency property so it takes part in WPF property change; registered
    /// without metadata, it starts as null.
    /// </summary>
    public static readonly DependencyProperty ViewModelProperty =
        DependencyProperty.Register("ViewModel", typeof(RunbookInputOutputViewModel), typeof(RunbookInputOutputView));

    public RunbookInputOutputView()
    {
        InitializeComponent();
        // The as-cast turns a DataContext of any other type into a null view model.
        DataContextChanged += (_, e) => ViewModel = e.NewValue as RunbookInputOutputViewModel;
        this.WhenActivated(d =>
        {
            // Pushes the view model back into DataContext; WPF raises no change for an unchanged
            // value, so this does not loop with the handler above.
            d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

            d(this.OneWayBind(
              ViewModel,
              vm => vm.InputParameters,
              v => v.InputsListBox.ItemsSource));

            d(this.OneWayBind(
              ViewModel,
              vm => vm.OutputTypes,
              v => v.OutputTypesListBox.ItemsSource));

            // Each list and its placeholder take opposite visibilities from the same flag, so
            // exactly one of the pair shows.
            d(this.OneWayBind(
              ViewModel,
              vm => vm.HasInputs,
              v => v.InputsListBox.Visibility,
              x => x ? Visibility.Visible : Visibility.Collapsed));

            d(this.OneWayBind(
              ViewModel,
              vm => vm.HasInputs,
              v => v.NoInputsToDisplay.Visibility,
              x => x ? Visibility.Collapsed : Visibility.Visible));

            d(this.OneWayBind(
              ViewModel,
              vm => vm.HasOutputTypes,
              v => v.OutputTypesListBox.Visibility,
              x => x ? Visibility.Visible : Visibility.Collapsed));

            d(this.OneWayBind(
              ViewModel,
              vm => vm.HasOutputTypes,
              v => v.NoOutputTypesToDisplay.Visibility,
              x => x ? Visibility.Collapsed : Visibility.Visible));

            d(this.BindCommand(
              ViewModel,
              vm => vm.AddInputParameter,
              v => v.AddParameterButton));

            d(this.BindCommand(
              ViewModel,
              vm => vm.AddOutputType,
              v => v.AddOutputTypeButton));

            // Two-way, so the key and double-click handlers below read the selection made in the
            // list.
            d(this.Bind(
              ViewModel,
              vm => vm.SelectedParameter,
              v => v.InputsListBox.SelectedItem));

            d(this.Bind(
              ViewModel,
              vm => vm.SelectedOutput,
              v => v.OutputTypesListBox.SelectedItem));

            // Runs when the activation disposables are released, that is on deactivation; the
            // null-conditional skips cleanup when no view model is attached.
            d(Disposable.Create(() => ViewModel?.CleanupEmptyOrDuplicateOutputTypes()));
        });
    }

    object IViewFor.ViewModel
    {
        get => ViewModel;
        set => ViewModel = (RunbookInputOutputViewModel)value;
    }

    public RunbookInputOutputViewModel ViewModel
    {
        get => (RunbookInputOutputViewModel)GetValue(ViewModelProperty);
        set => SetValue(ViewModelProperty, value);
    }

    private void InputsListBox_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Nothing happens unless a view model exists and a parameter is selected.
        if (ViewModel?.SelectedParameter is not {} selectedParameter)
        {
            return;
        }
        
        switch (e.Key)
        {
            case Key.Return:
                // Emitting one value into InvokeCommand runs the selected parameter's Update
                // command once.
                Observable.Return(Unit.Default).InvokeCommand(selectedParameter, x => x.Update);
                break;
            case Key.Delete:
                Observable.Return(Unit.Default).InvokeCommand(selectedParameter, x => x.Delete);
                break;
        }
    }

    private void InputsListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        if (ViewModel?.SelectedParameter is not {} selectedParameter)
        {
            return;
        }
        
        Observable.Return(Unit.Default).InvokeCommand(selectedParameter, x => x.Update);
    }

    private void OutputTypesListBox_OnKeyDown(object sender, KeyEventArgs e)
    {
        if (ViewModel?.SelectedOutput is not {} selectedOutput)
        {
            return;
        }
        
        switch (e.Key)
        {
            case Key.Delete:
                Observable.Return(Unit.Default).InvokeCommand(selectedOutput, x => x.Delete);
                break;
        }
    }

    private void OutputTypesListBox_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
    }
}
