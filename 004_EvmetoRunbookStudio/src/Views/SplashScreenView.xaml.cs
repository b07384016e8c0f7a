/*
 * Shows a splash screen whose version and status text come from a SplashScreenViewModel. The view
 * model sits in a dependency property and is kept in step with DataContext in both directions.
 * Changing DataContext sets ViewModel, and while the view is active, ViewModel is pushed back into
 * DataContext.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Windows;

using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels;

namespace Evmeto.RunbookStudio.Views {
    public partial class SplashScreenView : IViewFor<SplashScreenViewModel> {
        /// <summary>
        /// Backs ViewModel with a WPF dependency property, so the value is stored through GetValue
        /// and SetValue and can take part in WPF binding.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(SplashScreenViewModel), typeof(SplashScreenView));

        object IViewFor.ViewModel {
            get {
                return ViewModel;
            }
            set {
                // The explicit cast throws InvalidCastException for a non-null value of any other
                // type.
                ViewModel = (SplashScreenViewModel) value;
            }
        }

        public SplashScreenViewModel? ViewModel {
            get {
                return (SplashScreenViewModel?) GetValue(ViewModelProperty);
            }
            set {
                SetValue(ViewModelProperty, value);
            }
        }

        public SplashScreenView() {
            InitializeComponent();

            // The "as" cast turns any DataContext that is not a SplashScreenViewModel into null,
            // which clears ViewModel.
            DataContextChanged += delegate(object s, DependencyPropertyChangedEventArgs e) {
                                      ViewModel = e.NewValue as SplashScreenViewModel;
                                  };

            // Each subscription is added to the activation disposable, so it ends when the view is
            // deactivated and is made again on the next activation.
            this.WhenActivated(d => {
                                   this.WhenAnyValue(x => x.ViewModel)
                                       .BindTo(this, x => x.DataContext)
                                       .DisposeWith(d);

                                   this.OneWayBind(ViewModel, vm => vm.Version, v => v.VersionText.Text)
                                       .DisposeWith(d);
                                   this.OneWayBind(ViewModel, vm => vm.Status, v => v.StatusText.Text)
                                       .DisposeWith(d);
                               });
        }

        private void SplashScreenView_OnLoaded(object sender, RoutedEventArgs e) {
        }
    }
}
