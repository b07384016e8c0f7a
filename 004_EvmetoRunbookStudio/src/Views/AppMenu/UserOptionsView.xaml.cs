using Evmeto.RunbookStudio.ViewModels.AppMenu;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.AppMenu
{
    /// <summary>
    /// Options dialog: one tab per options group, all saved together.
    /// </summary>
    public partial class UserOptionsView : ReactiveWindow<UserOptionsViewModel>
    {
        public UserOptionsView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.OptionViewModels, v => v.OptionGroups.ItemsSource));
                d(this.BindCommand(ViewModel, vm => vm.Save, v => v.SaveButton));

                // Two-way: Save sets DialogResult, which closes the dialog. Cancel closes it through
                // IsCancel, leaving the options unsaved.
                d(this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult));
            });

            // The first group is shown when the dialog opens.
            OptionGroups.SelectedIndex = 0;
        }
    }
}
