/*
 * Shows a list of webhooks backed by a collection view model and keeps the list's items and
 * selection in step with that model through ReactiveUI bindings that last while the view is
 * active. Keyboard and double-click handlers act on whichever webhook the view model holds as
 * selected.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
	public partial class WebhookListView : ReactiveUserControl<AutomationWebhookCollectionViewModel>
	{
		public WebhookListView()
		{
			InitializeComponent();

			// The view model comes from the DataContext; a context of another type makes ViewModel
			// null.
			this.DataContextChanged += (sender, e) => ViewModel = e.NewValue as AutomationWebhookCollectionViewModel;

			this.WhenActivated(d =>
			{
				// Writes the view model back into DataContext, so XAML bindings see it.
				d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
				d(this.OneWayBind(ViewModel, vm => vm.Webhooks, v => v.WebhookList.ItemsSource));
				// Two-way, so list selection reaches SelectedItem, which both event handlers read.
				d(this.Bind(ViewModel, vm => vm.SelectedItem, v => v.WebhookList.SelectedItem));
				d(this.BindCommand(ViewModel, vm => vm.CreateWebhook, v => v.NewWebhookButton));
			});
		}

		private void WebhookList_OnKeyDown(object sender, KeyEventArgs e)
		{
			var selectedWebhook = ViewModel?.SelectedItem;

			if (selectedWebhook == null)
			{
				return;
			}

			switch (e.Key)
			{
				case Key.Return:
					// A one-value observable fires the selected webhook's command once.
					Observable.Return(Unit.Default).InvokeCommand(selectedWebhook, x => x.Update);
					break;
				case Key.Delete:
					Observable.Return(Unit.Default).InvokeCommand(selectedWebhook, x => x.Delete);
					break;
			}
		}

		private void WebhookList_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			var selectedWebhook = ViewModel?.SelectedItem;

			if (selectedWebhook != null)
			{
				Observable.Return(Unit.Default).InvokeCommand(selectedWebhook, x => x.Update);
			}
		}
	}
}
