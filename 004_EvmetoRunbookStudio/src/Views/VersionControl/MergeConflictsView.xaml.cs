/*
 * Shows the state of a merge that has conflicts. After activation it feeds DataContext from the
 * view model, turns ConflictCount into a header sentence and lists the conflicts in
 * MergeConflictList. It also binds the commit and abort buttons to the CommitMerge and AbortMerge
 * commands, and releases every binding through cleanUp on deactivation.
 */
#nullable enable
using System.Reactive.Disposables.Fluent;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    public partial class MergeConflictsView : ReactiveUserControl<MergeConflictsViewModel>
    {
        public MergeConflictsView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                // The count goes through FormatHeader before it reaches the header, so the text is
                // rebuilt each time ConflictCount changes.
                this.WhenAnyValue(x => x.ViewModel.ConflictCount, FormatHeader)
                    .BindTo(this, x => x.HeaderTextBlock.Text)
                    .DisposeWith(cleanUp);

                this.OneWayBind(
                        ViewModel,
                        vm => vm.MergeConflicts,
                        v => v.MergeConflictList.ItemsSource)
                    .DisposeWith(cleanUp);

                this.BindCommand(
                    ViewModel,
                    vm => vm.CommitMerge,
                    v => v.CommitButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(
                    ViewModel,
                    vm => vm.AbortMerge,
                    v => v.AbortButton)
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// Zero and one get fixed wording, and any other value uses the default arm, so 3 gives "3
        /// conflicts to resolve".
        /// </summary>
        private string FormatHeader(int conflictCount)
        {
            return conflictCount switch
            {
                0 => "All conflicts resolved",
                1 => "1 conflict to resolve",
                _ => $"{conflictCount} conflicts to resolve"
            };
        }
    }
}
