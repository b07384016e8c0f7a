/*
 * Wraps one recent-file record for the application menu, copying its fields into read-only
 * properties at construction and exposing commands that act on it. Most commands hand work to the
 * parent list: opening, removing, clearing unpinned entries and pin changes. Pin changes are
 * written into the shared model before the parent's AddOrUpdate call. Errors from opening a
 * runbook are shown through the message service.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Collections.Generic;
using EnsureThat;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Shared.Models;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu
{
    public sealed class RecentFileViewModel : ReactiveObject
    {
        private bool _isPinned;

        public RecentFileViewModel(RecentFileListViewModel parent, 
                                   RecentFileInfo model,
                                   IMessageService messageService)
        {
            Ensure.Any.IsNotNull(parent, nameof(parent));
            Ensure.Any.IsNotNull(model,  nameof(model));
            Ensure.Any.IsNotNull(messageService, nameof(messageService));

            Name =          model.Name;
            FilePath =      model.FilePath;
            LastModified =  model.LastModified;
            LastOpened =    model.LastOpened;
            IsPinned =      model.IsPinned;
            RunbookType =   model.RunbookType;

            CopyPathToClipboard = ReactiveCommand.Create(() => 
            {
                 Clipboard.SetText(FilePath);
            });

            ClearUnpinned = ReactiveCommand.Create(parent.ClearUnpinnedDocuments);

            // Exceptions from the async open reach ThrownExceptions, where only their message text
            // is shown to the user.
            Open = ReactiveCommand.CreateFromTask(async _ => await parent.OpenRunbookAsync(FilePath));
            Open.ThrownExceptions.Subscribe(ex => messageService.ShowError(ex.Message));

            RemoveFromList = ReactiveCommand.Create(() => parent.Remove(model));

            OpenFileLocation = ReactiveCommand.Create(() =>
            {
                // GetDirectoryName returns null for a root path, and a folder that does not exist
                // is also skipped, so in those cases the command does nothing.
                var dir = Path.GetDirectoryName(model.FilePath);
                if (dir is not null && Directory.Exists(dir))
                {
                    Process.Start("explorer", dir);
                }
            });

            PinToList = ReactiveCommand.Create(() =>
            {
                // Sets the pin flag on the shared model and passes it to the parent; this command
                // does not set this view model's IsPinned property.
                model.IsPinned = true;
                parent.AddOrUpdate(model);
            });

            UnpinFromList = ReactiveCommand.Create(() =>
            {
                model.IsPinned = false;
                parent.AddOrUpdate(model);
            });

            // WhenAnyValue emits the current value on subscription, and Skip(1) drops that value,
            // which was just copied from the model, so construction does not call AddOrUpdate.
            // Setting IsPinned from false to true later writes true into the model and calls
            // AddOrUpdate once.
            this.WhenAnyValue(x => x.IsPinned)
                .Skip(1)
                .Subscribe(x =>
                {
                    model.IsPinned = x;
                    parent.AddOrUpdate(model);
                });
        }

        public ReactiveCommand<Unit, Unit> ClearUnpinned { get; }
        public ReactiveCommand<Unit, Unit> CopyPathToClipboard { get; }
        public string FilePath { get; }

        public bool IsPinned
        {
            get => _isPinned;
            // Notifies only when the value actually differs, so assigning the same value does not
            // reach the pin subscription.
            set => this.RaiseAndSetIfChanged(ref _isPinned, value);
        }

        public DateTimeOffset? LastModified { get; }
        public DateTimeOffset? LastOpened { get; }
        public string Name { get; }
        public ReactiveCommand<Unit, Unit> Open { get; }
        public ReactiveCommand<Unit, Unit> OpenFileLocation { get; }
        public ReactiveCommand<Unit, Unit> PinToList { get; }
        public ReactiveCommand<Unit, Unit> RemoveFromList { get; }
        public AutomationRunbookType RunbookType { get; }
        public ReactiveCommand<Unit, Unit> UnpinFromList { get; }
    }
}
