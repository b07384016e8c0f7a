#nullable enable
using System.Reactive.Disposables.Fluent;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// One conflicted file: its path, the hint as tooltip, and the view model's mine/theirs menu.
    /// </summary>
    public partial class MergeConflictView : ReactiveUserControl<MergeConflictViewModel>
    {
        public MergeConflictView()
        {
            InitializeComponent();
            this.WhenActivated(cleanup =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanup);

                this.OneWayBind(ViewModel, vm => vm.RelativePath, v => v.PathText.Text)
                    .DisposeWith(cleanup);
                this.OneWayBind(ViewModel, vm => vm.Hint, v => v.PathText.ToolTip)
                    .DisposeWith(cleanup);
            });
        }

        private void ContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            // The menu items are rebuilt on each opening by the view model.
            if (sender is XamContextMenu menu)
            {
                ViewModel?.RefreshContextMenu(menu);
            }
        }
    }
}
