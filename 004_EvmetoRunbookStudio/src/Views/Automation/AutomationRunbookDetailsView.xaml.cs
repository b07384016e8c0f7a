/*
 * Shows a runbook's details by binding view-model properties to text blocks, an image and a tag
 * list while the control is active. The view model comes in through DataContext. A
 * DataContextChanged handler copies it into ViewModel, and once the control is activated ViewModel
 * is bound back to DataContext, so the two stay in step whichever one is set. Each binding is
 * handed to d, so all of them are disposed when the control deactivates.
 */
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public partial class AutomationRunbookDetailsView : ReactiveUserControl<AutomationRunbookDetailsViewModel>
    {
        public AutomationRunbookDetailsView()
        {
            InitializeComponent();
            // If the new DataContext is not an AutomationRunbookDetailsViewModel, the as cast
            // gives null and ViewModel is cleared.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as AutomationRunbookDetailsViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel,
                    vm => vm.RunbookName,
                    v => v.NameTextBlock.Text));
                d(this.OneWayBind(ViewModel,
                    vm => vm.ResourceGroupName,
                    v => v.ResourceGroupTextBlock.Text));
                d(this.OneWayBind(ViewModel,
                    vm => vm.AutomationAccountName,
                    v => v.AccountTextBlock.Text));
                d(this.OneWayBind(ViewModel,
                    vm => vm.SubscriptionName,
                    v => v.SubscriptionTextBlock.Text));
                d(this.OneWayBind(ViewModel,
                    vm => vm.Location,
                    v => v.LocationTextBlock.Text));
                d(this.OneWayBind(ViewModel,
                    vm => vm.State,
                    v => v.StatusTextBlock.Text));
                d(this.OneWayBind(ViewModel,
                    vm => vm.RunbookType,
                    v => v.RunbookTypeTextBlock.Text));
                // RunbookType feeds two bindings: the raw string for the text block, and an image
                // source through the converter.
                d(this.OneWayBind(ViewModel,
                    vm => vm.RunbookType,
                    v => v.RunbookTypeImage.Source,
                    new RunbookTypeStringConverter()));
                d(this.OneWayBind(ViewModel,
                    vm => vm.LastModified,
                    v => v.LastModifiedTextBlock.Text));
                d(this.OneWayBind(ViewModel,
                    vm => vm.Tags,
                    v => v.TagsList.ItemsSource));
                // Hidden rather than Collapsed keeps the panel's layout space when there are no
                // tags.
                d(this.OneWayBind(ViewModel,
                    vm => vm.Tags,
                    v => v.TagsPanel.Visibility,
                    x => x.Count == 0 ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible));
            });
        }
    }
}
