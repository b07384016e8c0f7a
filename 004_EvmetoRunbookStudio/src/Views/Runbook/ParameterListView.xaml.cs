/*
 * Code-behind for a list of runbook parameters. It ties a ParameterListViewModel to the list, the
 * search box, the optional-parameter toggle and the clear buttons through ReactiveUI bindings. All
 * of these are created on activation and disposed on deactivation. The view model is read from
 * DataContext and written back into it, so either side can supply it. A subscription scrolls the
 * selected parameter into view, and a key handler lets the Left and Right keys collapse or expand
 * that parameter.
 */
using System;
using System.CodeDom.Compiler;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ParameterListView
{
    public ParameterListView()
    {
        InitializeComponent();

        // Whatever DataContext is assigned from outside becomes the ViewModel; an object of any
        // other type yields null instead of throwing.
        DataContextChanged += (_, e) =>
        {
            ViewModel = e.NewValue as ParameterListViewModel;
        };

        this.WhenActivated(d =>
        {
            // Mirrors the view model back into DataContext, so XAML bindings and ReactiveUI
            // bindings act on the same object.
            d(this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext));

            d(this.OneWayBind(ViewModel, vm => vm.VisibleParameters, v => v.Parameters.ItemsSource));
            d(this.Bind(ViewModel, vm => vm.SelectedParameter, v => v.Parameters.SelectedItem));

            d(this.Bind(ViewModel, vm => vm.ShowOptionalParameters, v => v.ShowOptional.IsChecked));
            d(this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchText.Text));

            d(this.BindCommand(ViewModel, vm => vm.ClearAllParameters, v => v.ClearAllParametersButton));
            d(this.BindCommand(ViewModel, vm => vm.ClearAllOptionalParameters, v => v.ClearAllOptionalParametersButton));
            d(this.BindCommand(ViewModel, vm => vm.ClearSearchText, v => v.ClearSearchTextButton));

            // Turns the count into the checkbox label, so 3 becomes "3 Optional".
            d(this.OneWayBind(ViewModel, vm => vm.OptionalParametersCount, v => v.ShowOptional.Content, x => $"{x} Optional"));

            // Keep the selected parameter in view when it is expanded or its data source changes.
            d(this.WhenAnyValue(x => x.ViewModel.SelectedParameter.IsExpanded, x=>x.ViewModel.SelectedParameter.Designer.DataSource)
                .ObserveOnMainThread()
                .Select(_ => ViewModel?.SelectedParameter)
                .Where(x => x != null)
                .Subscribe(x => {
                    Parameters.ScrollIntoView(x);
                }));
        });
    }

    private void Parameters_KeyDown(object sender, KeyEventArgs e)
    {
        // With no selection there is nothing to expand or collapse.
        if (ViewModel?.SelectedParameter == null)
        {
            return;
        }

        e.Handled = false;

        // Any held modifier, such as Shift+Left, ends the handler without changing the parameter.
        if (Keyboard.Modifiers != ModifierKeys.None)
        {
            return;
        }

        switch (e.Key)
        {
            case Key.Left:
                ViewModel.SelectedParameter.IsExpanded = false;
                e.Handled = true;
                break;

            case Key.Right:
                ViewModel.SelectedParameter.IsExpanded = true;
                e.Handled = true;
                break;
        }

        e.Handled = false;
    }
}
