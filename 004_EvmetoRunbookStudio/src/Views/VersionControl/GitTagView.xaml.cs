/*
 * Displays a single tag by name and lets its view model work on the context menu before it
 * appears. On activation the view model is copied into DataContext and its Name is shown in
 * NameText, and both bindings are released on deactivation.
 */
#nullable enable
using System.Reactive.Disposables.Fluent;
using System.Windows.Controls;
using Infragistics.Controls.Menus;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class GitTagView : ReactiveUserControl<GitTagViewModel>
    {
        public GitTagView()
        {
            InitializeComponent();
            this.WhenActivated(cleanup =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanup);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.Name,
                        v => v.NameText.Text)
                    .DisposeWith(cleanup);
            });
        }

        /// <summary>
        /// Acts only when the sender is a XamContextMenu and a view model is attached; otherwise
        /// the menu opens without a refresh.
        /// </summary>
        private void ContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            if (sender is XamContextMenu menu)
            {
                ViewModel?.RefreshMenu(menu);
            }
        }
    }
}
