/*
 * Presents a labelled code editor for an activity's code and fills its context menu on demand. The
 * view model comes from DataContext changes, and the activation block then writes it back to
 * DataContext. Label, hint and the editor document flow one way from the view model.
 */
using Evmeto.RunbookStudio.ViewModels.Runbook;

using ReactiveUI;

using System.Reactive.Disposables;
using System.Windows;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for CodeActivityCodeView.xaml
    /// </summary>
    public partial class CodeActivityCodeView : ReactiveUserControl<CodeActivityCodeViewModel>
    {
        public CodeActivityCodeView()
        {
            InitializeComponent();

            DataContextChanged += (s, e) => { ViewModel = e.NewValue as CodeActivityCodeViewModel; };

            this.WhenActivated(disposable =>
            {
                disposable(this.OneWayBind(ViewModel, vm => vm.Label, v => v.Label.Label));
                disposable(this.OneWayBind(ViewModel, vm => vm.Hint, v => v.Label.HelpText));

                // DataContextChanged sets ViewModel, and this binding pushes the same object back,
                // so the two values stay equal.
                disposable(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                disposable(this.OneWayBind(ViewModel, vm => vm.Code, v => v.CodeEditor.Document));
            });
        }

        private void XamContextMenu_OnOpening(object sender, Infragistics.Controls.Menus.OpeningEventArgs e)
        {
            // The view model populates the menu only while it has no items, so the first opening
            // fills it and later openings reuse those items.
            if(sender is Infragistics.Controls.Menus.XamContextMenu cm && !cm.HasItems)
            {
                // The null-conditional skips population when no view model is set.
                ViewModel?.UpdateContextMenu(cm);
            }
        }
    }
}
