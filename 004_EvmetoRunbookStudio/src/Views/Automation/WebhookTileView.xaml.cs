/*
 * Draws one webhook tile with its name and expiry time and buttons wired to that webhook's Delete
 * and Update commands.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
	public partial class WebhookTileView : UserControl, IViewFor<WebhookTileViewModel>
	{
		/// <summary>
		/// ViewModel is stored in a dependency property, so WPF bindings or templates can set it.
		/// </summary>
		public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(WebhookTileViewModel), typeof(WebhookTileView));

		public WebhookTileView()
		{
			InitializeComponent();

			this.WhenActivated(d =>
			{
				d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, v => v.DataContext));
				d(this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameField.Text));
				d(this.OneWayBind(ViewModel, vm => vm.ExpiryTime, v => v.ExpirationField.Text));
				d(this.BindCommand(ViewModel, vm => vm.Delete, v => v.DeleteButton));
				d(this.BindCommand(ViewModel, vm => vm.Update, v => v.EditButton));
			});
		}

		public WebhookTileViewModel ViewModel
		{
			get { return (WebhookTileViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		/// <summary>
		/// The non-generic setter casts, so a view model of another type throws
		/// InvalidCastException, while null passes.
		/// </summary>
		object IViewFor.ViewModel
		{
			get { return ViewModel; }
			set { ViewModel = (WebhookTileViewModel)value; }
		}
	}
}
