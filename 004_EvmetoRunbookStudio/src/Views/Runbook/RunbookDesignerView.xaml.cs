    /*
     * The designer view keeps its ViewModel dependency property and its DataContext pointing at
     * the same object, whichever side is set first. While active, it binds name validation, shows
     * the runbook type as text, and switches between the notices list and a placeholder on the
     * validation result. It also binds the name and description both ways. Each binding is handed
     * to the activation disposable so it ends on deactivation.
     */
    using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;


namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class RunbookDesignerView : UserControl, IViewFor<RunbookDesignerViewModel>
    {
        public RunbookDesignerView()
        {
            InitializeComponent();
            // The as cast means that a DataContext of any other type sets ViewModel to null.
            this.DataContextChanged += (s, e) => this.ViewModel = e.NewValue as RunbookDesignerViewModel;

            this.WhenActivated(d =>
            {
                // Bind the view model
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.BindValidation(ViewModel, v => v.RunbookName, "Name"));

                // Custom binding to show the type as text instead of the enum integers
                d(this.OneWayBind(ViewModel, vm => vm.RunbookType, v => v.RunbookType.Text, vmToViewConverterOverride: new RunbookTypeStringConverter()));

                // The same IsValid value drives both elements with opposite hints. Invalid input
                // shows the failure list, and a valid result shows only the empty-notices text.
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.NoticesList.Visibility, vmToViewConverterOverride: new BooleanToVisibilityTypeConverter(), conversionHint: BooleanToVisibilityHint.Inverse));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationResult.IsValid, v => v.EmptyNoticesText.Visibility, vmToViewConverterOverride: new BooleanToVisibilityTypeConverter(), conversionHint: BooleanToVisibilityHint.None));
                d(this.OneWayBind(ViewModel, vm => vm.ValidationFailures, v => v.NoticesList.ItemsSource));

                d(this.Bind(ViewModel, vm => vm.RunbookName, v => v.RunbookName.Text));
                d(this.Bind(ViewModel, vm => vm.Description, v => v.Description.Text));
            });
        }

        /// <summary>
        /// The direct cast throws if the value is another type, but null passes through.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (RunbookDesignerViewModel)value; }
        public RunbookDesignerViewModel ViewModel
        {
            get => (RunbookDesignerViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register(nameof(ViewModel), typeof(RunbookDesignerViewModel), typeof(RunbookDesignerView));
    }
}
