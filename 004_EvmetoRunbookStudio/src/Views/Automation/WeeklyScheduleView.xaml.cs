/*
 * Binds a weekly schedule view model to seven day checkboxes and an error text while the view is
 * active. Each checkbox is bound both ways, so ticking a day updates the view model and changes
 * made in the view model show up in the boxes. The view's DataContext follows its ViewModel, and
 * the bound view model's validation result is shown below as text.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
	public partial class WeeklyScheduleView : UserControl, IViewFor<WeeklyScheduleViewModel>
	{
		public static readonly DependencyProperty ViewModelProperty =
			DependencyProperty.Register(nameof(ViewModel), typeof(WeeklyScheduleViewModel), typeof(WeeklyScheduleView));

		public WeeklyScheduleView()
		{
			InitializeComponent();

			this.WhenActivated(d =>
			{

				// Keeps DataContext equal to ViewModel, so XAML bindings follow it.
				d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

				d(this.Bind(ViewModel, vm => vm.Monday, v => v.Monday.IsChecked));
				d(this.Bind(ViewModel, vm => vm.Tuesday, v => v.Tuesday.IsChecked));
				d(this.Bind(ViewModel, vm => vm.Wednesday, v => v.Wednesday.IsChecked));
				d(this.Bind(ViewModel, vm => vm.Thursday, v => v.Thursday.IsChecked));
				d(this.Bind(ViewModel, vm => vm.Friday, v => v.Friday.IsChecked));
				d(this.Bind(ViewModel, vm => vm.Saturday, v => v.Saturday.IsChecked));
				d(this.Bind(ViewModel, vm => vm.Sunday, v => v.Sunday.IsChecked));

				// A converter turns the validation result into the first error message shown in
				// the error text.
				d(this.OneWayBind(ViewModel, vm => vm.ValidationResult, v => v.ErrorMessageText.Text, validationResult =>
					validationResult.FirstErrorMessagesOrDefault()));
			});
		}

		public WeeklyScheduleViewModel ViewModel
		{
			get { return (WeeklyScheduleViewModel)GetValue(ViewModelProperty); }
			set { SetValue(ViewModelProperty, value); }
		}

		object IViewFor.ViewModel
		{
			get { return ViewModel; }
			// The cast throws InvalidCastException for other types; null passes through.
			set { ViewModel = (WeeklyScheduleViewModel)value; }
		}
	}
}
