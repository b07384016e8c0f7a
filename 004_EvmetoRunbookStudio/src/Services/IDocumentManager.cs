/*
 * Declares the manager of open runbook documents. It holds the active document and DynamicData
 * observable lists of open documents and recent files, and it creates new runbooks of each type,
 * opens them from files or from automation runbooks, and reloads, saves and closes them. It also
 * takes part in closing through IGuardClose and IClose, and it is disposable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DynamicData;
using FluentResults;
using Evmeto.RunbookStudio.Models;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Models;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Services
{
    public interface IDocumentManager : IGuardClose, IClose, IDisposable
    {
        IDocumentViewModel ActiveDocument { get; set; }

        /// <summary>
        /// Open documents and recent files are observable lists that subscribers can watch for
        /// changes.
        /// </summary>
        IObservableList<IDocumentViewModel> Documents { get; }
        IObservableList<RecentFileInfo> RecentFiles { get; }

        void AddOrUpdate(RecentFileInfo item);

        void ClearUnpinnedDocuments();
        void CloseAllButThis(IDocumentViewModel document);

        void CloseAllDocuments();

        IEnumerable<IDocumentViewModel> GetTrackedDocuments();

        void NewGraphPowerShellRunbook();

        void NewGraphPowerShellWorkflowRunbook();

        void NewPowerShellRunbook();

        void NewPowerShellWorkflowRunbook();

        void NewPython2Runbook();

        void NewRunbook(AutomationRunbookType runbookType);

        void Open(IDocumentViewModel document);
        /// <summary>
        /// Unlike the overload above, which takes a document and returns nothing, this
        /// parameterless form returns a Task.
        /// </summary>
        Task Open();

        /// <summary>
        /// Opening from an AutomationRunbook returns a FluentResults Result, which carries any
        /// failure; opening from a file path returns only a Task.
        /// </summary>
        Task<Result> OpenRunbookAsync(AutomationRunbook runbook);

        Task OpenRunbookAsync(string filePath);

        Task<Result> OpenRunbookDraftAsync(AutomationRunbook runbook);

        Task OpenRunbooksAsync(IEnumerable<string> filePaths);

        /// <summary>
        /// The force flag defaults to false in each reload method.
        /// </summary>
        Task ReloadAllDocumentsAsync(bool force = false);
        Task ReloadAllTrackedDocumentsAsync(bool force = false);
        Task ReloadDocumentAsync(string filePath, bool force = false);

        void Remove(RecentFileInfo item);

        void Save(IDocumentViewModel document);

        void SaveAll();

        void SaveAs(IDocumentViewModel document);

        /// <summary>
        /// Takes one document, while TryCloseAllDocuments applies to every open document.
        /// </summary>
        void TryClose(IDocumentViewModel document);
        void TryCloseAllDocuments();

        /// <summary>
        /// Two overloads: one takes a runbook and an explicit file path, the other takes a runbook
        /// view model.
        /// </summary>
        void UpdateRecentlySaved(IRunbook runbook, string filePath);
        void UpdateRecentlySaved(IRunbookViewModel viewModel);
    }
}
