/*
 * Shows an invocation activity's output path with a browse command. It implements IViewFor by hand
 * on a plain UserControl, storing the view model in a dependency property. DataContext changes
 * feed the view model, which is bound back to DataContext on activation.
 */
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    /// <summary>
    /// Interaction logic for CommandActivityOutputView
    /// </summary>
    public partial class CommandActivityOutputView : UserControl, IViewFor<InvocationActivityOutputViewModel>
    {
        public InvocationActivityOutputViewModel ViewModel
        {
            get => (InvocationActivityOutputViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// A dependency property lets ViewModel be set through WPF bindings and raises change
        /// notifications that WhenAnyValue can observe.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof (InvocationActivityOutputViewModel),
                typeof (CommandActivityOutputView));

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast throws InvalidCastException for an object of another type, unlike the "as"
            // used for DataContext changes below.
            set => ViewModel = (InvocationActivityOutputViewModel) value;
        }

        public CommandActivityOutputView()
        {
            InitializeComponent();

            DataContextChanged += (sender, e) => ViewModel = e.NewValue as InvocationActivityOutputViewModel;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Browse, v => v.BrowseButton.Command));
                // Two-way, so text typed in PathBox and a path set through Browse both show in the
                // same view model property.
                d(this.Bind(ViewModel, vm => vm.OutputPath, v => v.PathBox.Text));
            });
        }
    }
}
