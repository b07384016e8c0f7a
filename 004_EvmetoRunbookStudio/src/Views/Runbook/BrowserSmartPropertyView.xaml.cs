/*
 * Shows one editable property with a label, a hint tooltip and a browse button, all wired through
 * ReactiveUI bindings to its view model. The bindings are made when the control is activated, and
 * each one is registered for disposal when it is deactivated.
 */
using System.Reactive.Disposables;

using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.Runbook;

using System.Windows;
using System.Windows.Controls;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for BrowserSmartPropertyView.xaml
    /// </summary>
    public partial class BrowserSmartPropertyView : ReactiveUserControl<BrowserSmartPropertyViewModel>
    {
        public BrowserSmartPropertyView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                // Mirrors the view model into DataContext, so plain XAML bindings in the markup
                // resolve against it.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.Label, v => v.Label.Content));
                d(this.OneWayBind(ViewModel, vm => vm.Description, v => v.HintTextBox.ToolTip));
                // For example, IsMandatory true renders the label in FontWeights.Medium and false
                // renders it in Normal.
                d(this.OneWayBind(ViewModel, vm => vm.IsMandatory, v => v.Label.FontWeight, x => x ? FontWeights.Medium : FontWeights.Normal));
                d(this.OneWayBind(ViewModel, vm => vm.Value, v => v.ValueField.ToolTip));

                d(this.BindCommand(ViewModel, vm => vm.Browse, v => v.BrowseButton));
                d(this.Bind(ViewModel, vm => vm.Value, v => v.ValueField.Text));
            });
        }
    }
}
