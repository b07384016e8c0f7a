/*
 * A user control that, while it is active, keeps its stroke color picker and theme selector in
 * two-way sync with an appearance options view model.
 */
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI.Wpf;
using System.Reactive.Disposables;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Interaction logic for AppearanceOptionsView.xaml
    /// </summary>
    public partial class AppearanceOptionsView : UserControl, IViewFor<AppearanceOptionsViewModel>
    {
        /// <summary>
        /// As a dependency property, the view model can be set or bound from XAML.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(AppearanceOptionsViewModel), typeof(AppearanceOptionsView));


        public AppearanceOptionsViewModel ViewModel
        {
            get => (AppearanceOptionsViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        /// <summary>
        /// ReactiveUI's untyped access casts to the typed property, so setting a value of the wrong
        /// type throws.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (AppearanceOptionsViewModel)value;
        }

        public AppearanceOptionsView()
        {
            InitializeComponent();

            // Disposing through d removes these bindings when the control deactivates.
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.Bind(ViewModel, vm => vm.ActivityStrokeColor, v => v.ActivityStrokeColor.SelectedColor));
                // Binds SelectedValue, so the value written back depends on the combo box's
                // SelectedValuePath.
                d(this.Bind(ViewModel, vm => vm.Theme, v => v.ThemeComboBox.SelectedValue));
            });
        }
    }
}
