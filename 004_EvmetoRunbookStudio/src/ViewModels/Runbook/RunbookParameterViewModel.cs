/*
 * Wraps one runbook parameter for the UI, exposing its fields read-only plus two commands. Delete
 * asks for yes/no confirmation, then removes the parameter from the owning runbook. Update opens
 * an edit dialog and, if it returns a parameter with a new name, has the runbook move data sources
 * from the old name to the new one.
 */
using System;
using System.Reactive;
using System.Windows;
using DynamicData.Kernel;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class RunbookParameterViewModel : ReactiveObject, IRunbookParameterViewModel
    {
        private readonly IDialogService _dialogService;

        public RunbookParameterViewModel(IGraphicalRunbookViewModel runbook,
                                         RunbookParameter parameter,
                                         IDialogService dialogService)
        {
            // All three dependencies must be non-null or Ensure throws, so the commands use them
            // without further checks.
            Runbook = Ensure.Any.IsNotNull(runbook, nameof(runbook));
            Model = Ensure.Any.IsNotNull(parameter, nameof(parameter));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));

            Delete = ReactiveCommand.Create(OnDelete);
            Update = ReactiveCommand.Create(OnUpdate);
        }

        public RunbookParameter Model { get; }

        public IGraphicalRunbookViewModel Runbook { get; }

        public ReactiveCommand<Unit, Unit> Delete { get; }

        public string Description => Model.Description;

        public ReactiveCommand<Unit, Unit> Update { get; }

        public string Id => Model.Id;

        public bool IsRequired => Model.IsRequired;

        public string Name => Model.Name;

        public int Position => Model.Position;

        public string TypeName => Model.TypeName;

        private void OnDelete()
        {
            var message = $"Are you sure you want to delete the parameter '{Model}'?";
            var result = _dialogService
                .ShowYesOrNo(message);

            if (result == MessageBoxResult.Yes)
            {
                Runbook.Remove(Model);
            }
        }

        private void OnUpdate()
        {
            // Read before the dialog runs, so the comparison below still sees the old name if the
            // dialog edits Model in place.
            var originalName = Model.Name;

            Optional<RunbookParameter> updated = _dialogService
                .ShowAddOrUpdateRunbookParameterDialog(Runbook, Model);

            // An empty result leaves data sources untouched.
            if (!updated.HasValue)
            {
                return;
            }

            var newName = updated.Value.Name;

            // The comparison is ordinal, so a change only in letter case, such as 'path' to
            // 'Path', still triggers the rename.
            if (!newName.Equals(originalName, StringComparison.Ordinal))
            {
                Runbook.UpdateRunbookParameterDataSources(originalName, newName);
            }
        }
    }
}
