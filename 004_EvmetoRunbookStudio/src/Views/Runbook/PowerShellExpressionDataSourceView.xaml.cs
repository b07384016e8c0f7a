/*
 * Edits a PowerShell expression data source. The view model's Code is bound two-way to the
 * Expression text box. When the view loads, the view model's context menu is attached to that text
 * box through an Infragistics ContextMenuManager.
 */
using System.Windows;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public partial class PowerShellExpressionDataSourceView
{
    public PowerShellExpressionDataSourceView()
    {
        InitializeComponent();
        DataContextChanged += (sender, e) => ViewModel = e.NewValue as PowerShellExpressionDataSourceViewModel;

        this.WhenActivated(d =>
        {
            d(this.WhenAnyValue(x => x.ViewModel)
                .BindTo(this, x => x.DataContext));

            d(this.Bind(ViewModel, x => x.Code, v => v.Expression.Text));
        });
    }

    private void PowerShellExpressionDataSourceView_OnLoaded(object sender, RoutedEventArgs e)
    {
        // If no view model is set when Loaded fires, the manager is created with a null menu.
        ContextMenuManager manager = new ContextMenuManager
        {
            ContextMenu = ViewModel?.ContextMenu
        };

        ContextMenuService.SetManager(Expression, manager);
    }
}
