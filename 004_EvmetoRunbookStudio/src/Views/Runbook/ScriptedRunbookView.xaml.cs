/*
 * Hosts a syntax editor for a scripted runbook and keeps its selection in step with the view
 * model. On activation the view hands itself to the view model and binds zoom both ways. It also
 * shows the view model's Script document and wires the edit menu items to the view model's
 * commands. Each selection change in the editor is pushed into SelectionStart and SelectionLength.
 * SelectAll and a left click set the selection through UpdateSelection.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Input;
using ReactiveUI;
using Infragistics.Controls.Editors;
using Infragistics.Documents;
using Infragistics.Documents.Parsing;
using Evmeto.RunbookStudio.ViewModels.Runbook;

namespace Evmeto.RunbookStudio.Views.Runbook
{
    public partial class ScriptedRunbookView : IScriptedRunbookView
    {
        public ScriptedRunbookView()
        {
            InitializeComponent();

            // Assigning DataContext from outside also sets ViewModel, so the activation bindings
            // find a view model.
            DataContextChanged += (s, e) =>
            {
                ViewModel = e.NewValue as ScriptedRunbookViewModel;
            };

            this.WhenActivated(cleanUp =>
            {
                this
                    .WhenAnyValue(x => x.ViewModel)
                    .WhereNotNull()
                    .Subscribe(viewModel =>
                    {
                        // Runs again whenever ViewModel changes to a non-null value, so the
                        // current view model can always call back into this control.
                        viewModel.View = this;
                    })
                    .DisposeWith(cleanUp);

                this
                    .Bind(ViewModel, viewModel => viewModel.ZoomLevel, view => view.ContentEditor.ZoomLevel)
                    .DisposeWith(cleanUp);

                // The editor edits the view model's document, so the runbook's text is shown and
                // what is typed reaches the runbook.
                this
                    .OneWayBind(ViewModel, viewModel => viewModel.Script, view => view.ContentEditor.Document)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, viewModel => viewModel.Cut, view => view.CutMenuItem).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, viewModel => viewModel.Copy, view => view.CopyMenuItem).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, viewModel => viewModel.Paste, view => view.PasteMenuItem).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, viewModel => viewModel.Delete, view => view.DeleteMenuItem).DisposeWith(cleanUp);
                this.BindCommand(ViewModel, viewModel => viewModel.SelectAll, view => view.SelectAllMenuItem).DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// Focuses the editor, collapses the selection at offset 0, then spans it from 0 to the
        /// snapshot length. For example, a 120-character script is selected from 0 to 120.
        /// </summary>
        public void SelectAll()
        {
            ContentEditor.Focus();

            UpdateSelection(0, 0);
            UpdateSelection(0, ContentEditor.ActiveDocumentView.CurrentSnapshot.Length);
        }

        private void ContentEditor_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // If they click, start txselection from zero
            UpdateSelection(0, 0);
        }

        private void ContentEditor_OnSelectionChanged(object sender, SyntaxEditorSelectionChangedEventArgs e)
        {
            // When no view model is attached, both assignments are skipped. Each change overwrites
            // both values from the editor's selection manager.
            ViewModel?.SelectionStart = (int) e.DocumentView.SelectionManager.SelectionStartNormalized;
            ViewModel?.SelectionLength = e.DocumentView.SelectionManager.SelectionLength;
        }

        /// <summary>
        /// Turns character offsets into snapshot points through text locations in the current
        /// snapshot. start + length must lie within the snapshot's length. With length 0, start and
        /// end coincide, leaving an empty selection at start.
        /// </summary>
        private void UpdateSelection(int start, int length)
        {
            TextDocumentSnapshot snapshot = ContentEditor.ActiveDocumentView.CurrentSnapshot;
            TextLocation textLocation = snapshot.LocationFromOffset(start);
            TextLocation endLocation = snapshot.LocationFromOffset(start + length);

            SnapshotPoint snapshotStart = SnapshotPoint.FromTextLocation(textLocation, snapshot);
            SnapshotPoint snapshotEnd = SnapshotPoint.FromTextLocation(endLocation, snapshot);

            ContentEditor.ActiveDocumentView.SelectionManager.SelectionStart = snapshotStart;
            ContentEditor.ActiveDocumentView.SelectionManager.SelectionEnd = snapshotEnd;
        }
    }

    public abstract class ScriptedRunbookViewBase : ReactiveUserControl<ScriptedRunbookViewModel>
    {
    }
}
