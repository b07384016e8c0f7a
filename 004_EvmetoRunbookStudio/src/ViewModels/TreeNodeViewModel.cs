/*
 * Base for nodes in a tree view. It requires a non-blank name and a message service, and exposes
 * expansion, selection and name as change-notifying properties. By default a node has no children.
 * It also offers subclasses short wrappers around the message service for dialogs, status text and
 * busy indicators.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System;
using System.Collections.Generic;

namespace Evmeto.RunbookStudio.ViewModels
{
    public abstract class TreeNodeViewModel : ReactiveObject
    {
        private bool _isExpanded;
        private bool _isSelected;
        private string _name;
        protected IMessageService MessageService { get; }

        protected TreeNodeViewModel(string name, IMessageService messageService)
        {
            // EnsureArg throws if the name is null or whitespace; values assigned later through
            // the Name setter are not checked.
            Name = EnsureArg.IsNotNullOrWhiteSpace(name);
            MessageService = EnsureArg.IsNotNull(messageService);
        }

        /// <summary>
        /// An empty array makes the node a leaf; container nodes override this to return their
        /// children.
        /// </summary>
        public virtual IEnumerable<TreeNodeViewModel> Children => Array.Empty<TreeNodeViewModel>();

        public bool IsExpanded
        {
            get => _isExpanded;
            set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => this.RaiseAndSetIfChanged(ref _isSelected, value);
        }

        public string Name
        {
            get => _name;
            set => this.RaiseAndSetIfChanged(ref _name, value);
        }

        public void Dispose()
        {
            Dispose(true);
            // Dispose calls the overridable Dispose(true) hook, then suppresses finalization.
            GC.SuppressFinalize(this);
        }

        public override string ToString()
        {
            // ToString returns the node name, so any display that falls back to ToString shows
            // that name.
            return Name;
        }

        protected virtual void Dispose(bool disposing)
        {
            // no op
        }

        protected IDisposable ShowBusyCursor() =>
            MessageService.ShowBusyCursor();

        protected IDisposable ShowBusyOverlay(string message) =>
            MessageService.ActivateBusyOverlay(message);

        protected void ShowError(string message) =>
            MessageService.ShowError(message);

        protected void ShowError(Exception error)
        {
            // Only the exception's message is passed on; a null exception is rejected first.
            Ensure.That(error, nameof(error)).IsNotNull();
            MessageService.ShowError(error.Message);
        }

        protected void ShowInfo(string message) =>
            MessageService.ShowInfo(message);

        protected void ShowStatusMessage(string message) =>
            MessageService.ShowStatusMessage(message);

        protected void ShowWarning(string message) =>
            MessageService.ShowWarning(message);

        protected System.Windows.MessageBoxResult ShowYesOrNo(string message) =>
            MessageService.ShowYesOrNo(message);
    }
}
