/*
 * While the view is active, each ViewModel value is copied into DataContext, so the field's XAML
 * bindings resolve against the view model; no other bindings are made here.
 */
using System.Reactive.Disposables;
using System.Windows;

using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook;

/// <summary>
/// Interaction logic for SmartConnectionFieldView.xaml
/// </summary>
public partial class SmartConnectionFieldView : IViewFor<SmartConnectionFieldViewModel>
{
    public SmartConnectionFieldView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext)
                .DisposeWith(d);
        });
    }
}
