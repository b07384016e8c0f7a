/*
 * Lists the parameter sets, binds the selection both ways and keeps the selected set scrolled into
 * view. Each subscription is registered with DisposeWith, so deactivation tears them all down
 * together.
 */
using System;
using System.CodeDom.Compiler;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class ParameterSetsView : IViewFor<ParameterSetsViewModel>
{
    public ParameterSetsView()
    {
        InitializeComponent();
        DataContextChanged += (sender, e) => ViewModel = e.NewValue as ParameterSetsViewModel;

        this.WhenActivated(cleanUp =>
        {
            this.WhenAnyValue(x=>x.ViewModel)
                .BindTo(this, x=>x.DataContext)
                .DisposeWith(cleanUp);

            this.OneWayBind(ViewModel, vm => vm.ParameterSets, v => v.ParameterSets.ItemsSource)
                .DisposeWith(cleanUp);

            // The selection binding is two-way, so picking a row updates the view model's
            // SelectedItem, and setting it from code selects the row.
            this.Bind(ViewModel, vm => vm.SelectedItem, v => v.ParameterSets.SelectedValue)
                .DisposeWith(cleanUp);

            // WhereNotNull drops null values, so ScrollIntoView only ever receives an actual item.
            this.WhenAnyValue(x => x.ViewModel.SelectedItem).WhereNotNull()
                .Subscribe(x =>
                {
                    ParameterSets.ScrollIntoView(x);
                })
                .DisposeWith(cleanUp);
        });
    }
}
