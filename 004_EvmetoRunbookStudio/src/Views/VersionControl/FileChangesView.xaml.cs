/*
 * Binds the changed-files panel to its view model. The panel has a header that counts changes, a
 * stage-all checkbox, discard-all and commit buttons, the list of per-file rows, a detached-head
 * warning and an amend checkbox. All bindings exist only while the control is activated and are
 * disposed through d on deactivation.
 */
using System.Reactive.Linq;
using System.Reactive.Disposables.Fluent;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class FileChangesView : ReactiveUserControl<FileChangesViewModel>
    {
        public FileChangesView()
        {
            InitializeComponent();
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel,
                    vm => vm.ChangeCount,
                    v => v.HeaderTextBlock.Text,
                    FormatHeader));

                d(this.Bind(ViewModel,
                    vm => vm.AllSelected,
                    v => v.StageAllCheckbox.IsChecked));

                // The same checkbox is two-way bound to AllSelected above and also invokes
                // SelectAll when clicked.
                d(this.BindCommand(ViewModel,
                    vm => vm.SelectAll,
                    v => v.StageAllCheckbox));

                d(this.BindCommand(ViewModel,
                    vm => vm.DiscardAll,
                    v => v.DiscardAllButton));

                d(this.BindCommand(ViewModel,
                    vm => vm.Commit,
                    v => v.CommitButton));

                // The commit button's caption comes from CommitHelp, so its text changes with the
                // view model's state.
                d(this.OneWayBind(ViewModel,
                    vm => vm.CommitHelp,
                    v => v.CommitButton.Content));

                d(this.OneWayBind(ViewModel,
                    vm => vm.ChangedFiles,
                    v => v.ChangedFilesList.ItemsSource));

                // The warning is visible only while IsDetachedHead is true, and is collapsed
                // otherwise so that it takes no layout space.
                d(this.OneWayBind(ViewModel,
                    vm => vm.IsDetachedHead,
                    v => v.IsDetachedHeadWarning.Visibility,
                    x => (x) ? Visibility.Visible : Visibility.Collapsed));

                // IsChecked is a bool?, so the view-to-model converter maps an indeterminate
                // (null) state to false.
                d(this.Bind(ViewModel,
                    vm => vm.IsAmending,
                    v => v.IsAmendingCheckBox.IsChecked,
                    x => x,
                    x => x == true)); // if null; false

            });
        }

        /// <summary>
        /// Turns the count into header text: 0 gives "No Changes", 1 gives the singular form, and 5
        /// gives "5 changed files".
        /// </summary>
        private static string FormatHeader(int numChanged)
        {
            return numChanged switch
            {
                0 => "No Changes",
                1 => "1 changed file",
                _ => $"{numChanged} changed files",
            };
        }
    }
}
