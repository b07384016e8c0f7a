/*
 * Hosts the editor for one activity link's condition and keeps its controls in step with an
 * ActivityLinkConditionViewModel. The view model arrives through DataContext and is written back
 * to DataContext while the view is active, so either side can set it. Once activated, the editor
 * and reset buttons run view model commands. The expression box is two-way bound to the PowerShell
 * expression, and the apply toggle is two-way bound to IsConditionEnabled, which also enables the
 * box and blocks the right-click menu. The view model fills that menu the first time it opens.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook;

public abstract class ActivityLinkConditionViewBase : ReactiveUserControl<ActivityLinkConditionViewModel>
{
}

/// <summary>
/// Interaction logic for ActivityLinkConditionView.xaml
/// </summary>
public partial class ActivityLinkConditionView : ActivityLinkConditionViewBase
{
    public ActivityLinkConditionView()
    {
        InitializeComponent();

        // A DataContext of any other type, or none, leaves ViewModel null.
        DataContextChanged += (s, e) => ViewModel = e.NewValue as ActivityLinkConditionViewModel;

        this.WhenActivated(
            (CompositeDisposable cleanUp) =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, y => y.DataContext)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, viewModel => viewModel.ShowConditionEditor, view => view.ShowEditorButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, viewModel => viewModel.Reset, view => view.ResetButton)
                    .DisposeWith(cleanUp);

                // While the condition is enabled the context menu does not open at all; while it
                // is disabled, a right click opens it.
                this.OneWayBind(ViewModel, viewModel => viewModel.IsConditionEnabled, 
                        view => view.ContextMenuManager.OpenMode,
                        x => x ? OpenMode.None : OpenMode.RightClick)
                    .DisposeWith(cleanUp);
                
                // Bind IsEnabled on the expression based on the condition being enabled
                this.OneWayBind(
                        this.ViewModel,
                        viewModel => viewModel.IsConditionEnabled,
                        view => view.ExpressionText.IsEnabled)
                    .DisposeWith(cleanUp);

                // Bind IsReadOnly on the expression based on the condition being graphical
                this.OneWayBind(
                        this.ViewModel,
                        viewModel => viewModel.IsGraphicalCondition,
                        view => view.ExpressionText.IsReadOnly)
                    .DisposeWith(cleanUp);
                
                this.Bind(
                        this.ViewModel,
                        viewModel => viewModel.PowerShellExpression,
                        view => view.ExpressionText.Text)
                    .DisposeWith(cleanUp);
                
                // Two-way, so clicking the toggle changes IsConditionEnabled, which in turn drives
                // the menu open mode and ExpressionText.IsEnabled above.
                this.Bind(
                        this.ViewModel,
                        viewModel => viewModel.IsConditionEnabled,
                        view => view.ApplyConditionButton.IsChecked)
                    .DisposeWith(cleanUp);
            });

    }

    private void XamContextMenu_OnOpening(object sender, OpeningEventArgs e)
    {
        // Populate the context menu from the view model
        if (sender is XamContextMenu cm)
        {
            // Items are added only while the menu is empty, so after the first opening the same
            // items are kept and UpdateContextMenu is not called again.
            if (!cm.HasItems)
            {
                ViewModel?.UpdateContextMenu(cm);
            }
        }
    }
}
