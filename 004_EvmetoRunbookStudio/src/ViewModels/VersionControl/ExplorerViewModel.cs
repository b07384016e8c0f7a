/*
 * Gives the explorer a fixed set of panels: toolbox, cloud, active repository, file changes and
 * merge conflicts. They are stored under the keys 0 to 4 in a source cache. One pipeline sorts the
 * panels by key and unwraps them into a second cache. Another re-checks each panel's IsVisible
 * whenever it changes and binds only the visible ones to Panels on the main thread. A third
 * watches Panels and resets the selected index to 0 when it is -1. The Show methods find a panel
 * by key, whether visible or not, and mark it selected.
 */
namespace Evmeto.RunbookStudio.ViewModels.VersionControl
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using DynamicData;
    using DynamicData.Binding;
    using DynamicData.Kernel;

    using Evmeto.Azure.GraphRunbook.Model.Serialization;
    using Evmeto.RunbookStudio.Helpers;
    using Evmeto.RunbookStudio.Services;

    using ReactiveUI;

    public sealed class ExplorerViewModel : GroupViewModel
    {
        /// <summary>
        /// Keys set the display order, since panels are sorted by ascending key; the toolbox and
        /// cloud panels use the literals 0 and 1.
        /// </summary>
        private const int ActiveRepositoryKey = 2;

        private const int FileChangesKey = 3;
        private readonly ReadOnlyObservableCollection<GroupViewModel> _visiblePanels;
        private readonly SourceCache<KeyValuePair<int, GroupViewModel>, int> _cache;
        private readonly CompositeDisposable _cleanUp;
        private const int MergeConflictKey = 4;
        private int _selectedPanelIndex;

        public ExplorerViewModel(IMessageService messageService,
                                 IViewModelFactory viewModelFactory)
            : base(messageService, "Explorer")
        {
            _ = EnsureThat.Ensure.Any.IsNotNull(viewModelFactory);

            _cache = new SourceCache<KeyValuePair<int, GroupViewModel>, int>(x => x.Key);

            AddPanel(0, viewModelFactory.ToolboxViewModel());
            AddPanel(1, viewModelFactory.CloudViewModel());
            AddPanel(ActiveRepositoryKey, viewModelFactory.ActiveRepositoryViewModel());
            AddPanel(FileChangesKey, viewModelFactory.FileChangesViewModel());
            AddPanel(MergeConflictKey, viewModelFactory.MergeConflictsViewModel());

            // DisposeMany disposes each panel when it is removed from the cache or when this
            // pipeline is disposed.
            IObservableCache<GroupViewModel, int> panelCache =
                _cache
                    .Connect()
                    .Sort(SortExpressionComparer<KeyValuePair<int, GroupViewModel>>.Ascending(x => x.Key))
                    .Transform(x => x.Value)
                    .DisposeMany()
                    .AsObservableCache();

            // AutoRefresh re-runs the filter when a panel's IsVisible changes, so hiding a panel
            // removes it from Panels without touching the cache.
            IDisposable panelCleanUp =
                panelCache
                    .Connect()
                    .AutoRefresh(x => x.IsVisible)
                    .Filter(x => x.IsVisible)
                    .ObserveOnMainThread()
                    .Bind(out _visiblePanels)
                    .Subscribe();

            // Runs SelectDefaultPanel with the full visible list after every change to Panels.
            IDisposable selectPane =
                _visiblePanels
                    .ToObservableChangeSet()
                    .ObserveOnMainThread()
                    .ToCollection()
                    .Do(SelectDefaultPanel)
                    .Subscribe();

            _cleanUp = new CompositeDisposable(_cache, panelCache, panelCleanUp, selectPane);
        }

        /// <summary>
        /// The field starts at 0; SelectDefaultPanel changes it only when it has been set to -1 and
        /// at least one panel is visible.
        /// </summary>
        public int SelectedPanelIndex
        {
            get => _selectedPanelIndex;
            set => this.RaiseAndSetIfChanged(ref _selectedPanelIndex, value);
        }

        public void ShowMergeConflictsPane()
        {
            ShowPanel(MergeConflictKey);
        }

        public void ShowFileChangesPane()
        {
            ShowPanel(FileChangesKey);
        }

        public void ShowActiveRepositoryPane()
        {
            ShowPanel(ActiveRepositoryKey);
        }

        public ReadOnlyObservableCollection<GroupViewModel> Panels => _visiblePanels;

        public override string ToString() => DisplayName;

        protected override void Dispose(bool disposing)
        {
            // Own pipelines and panels are released before the base class is disposed.
            _cleanUp.Dispose();
            base.Dispose(disposing);
        }

        private void AddPanel(int index, GroupViewModel designer)
        {
            _ = EnsureThat.Ensure.Any.IsNotNull(designer);
            _cache.AddOrUpdate(new KeyValuePair<int, GroupViewModel>(index, designer));
        }

        private void SelectDefaultPanel(IEnumerable<GroupViewModel> designers)
        {
            if (SelectedPanelIndex == -1 && designers.Any())
            {
                SelectedPanelIndex = 0;
            }
        }

        private void ShowPanel(int key)
        {
            // A key that is not in the cache throws RunbookSerializationException. Selection goes
            // through the panel's IsSelected and does not change SelectedPanelIndex.
            KeyValuePair<int, GroupViewModel> pair = _cache.Lookup(key).ValueOrThrow(() => new RunbookSerializationException("Panel not found"));
            pair.Value.IsSelected = true;
        }
    }
}
