namespace Evmeto.RunbookStudio.ViewModels.Runbook;

using DynamicData;
using DynamicData.Binding;
using EnsureThat;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Linq;


/// <summary>
/// One node of the output tree; children are created lazily the first time the node is expanded.
/// </summary>
public sealed class OutputTypeViewModel : ReactiveObject, IDisposable
{
    private readonly ReadOnlyObservableCollection<OutputTypeViewModel> _properties;
    public OutputTypeViewModel(string name, BasicTypeInfo dataType, IDiscoveryService discoveryService, OutputTypeViewModel? parent = null)
    {
        Name = EnsureThat.EnsureArg.IsNotNullOrEmpty(name);
        _basicTypeInfo = Ensure.Any.IsNotNull(dataType);
        Parent = parent;

        // The root has an empty path, and its direct children use their bare name, so a child "Id"
        // of child "Item" gets the path "Item.Id", not ".Item.Id".
        OutputPath = parent == null ? string.Empty : parent.IsRoot ? name : parent.OutputPath + "." + name;

        var sourceList = new SourceList<BasicPropertyInfo>();
        // A placeholder child is added only when the type has properties, so the tree shows an
        // expander; types without properties stay leaves.
        if (_basicTypeInfo.Properties.Count > 0)
        {
            // If we bind the subscription to childprops in the constructor, we'll have
            // an infinite loop, so we use a dummy entry to expand the level when first opened.
            sourceList.Add(new BasicPropertyInfo("Dummy", "System.String"));
        }

        var cleanUp = sourceList.Connect()
            .Transform(x => 
            {
                var info = discoveryService.GetTypeInformation(x.PropertyTypeName);
                // Each child gets this node as parent, so its OutputPath is built from this node's
                // path.
                return new OutputTypeViewModel(x.Name, info, discoveryService, this);
            })
            .ObserveOn(ReactiveUI.RxSchedulers.MainThreadScheduler)
            .Bind(out _properties)
            .DisposeMany()
            .Subscribe();

        // Loads only once: collapsing and expanding again keeps the already built children.
        this.WhenAnyValue(x => x.IsExpanded)
            .Where(x => x && !_isLoaded)
            .Subscribe(_ =>
            {
                // Clear and AddRange run in one Edit, so the placeholder's view model is removed
                // and disposed in the same change set that adds the real children.
                sourceList.Edit(innerList =>
                {
                    innerList.Clear();
                    innerList.AddRange(_basicTypeInfo.Properties);
                });

                _isLoaded = true;
            });

        // Disposing the source list and the pipeline also disposes every child view model through
        // DisposeMany, so the whole subtree is released.
        _cleanUp = new CompositeDisposable(sourceList, cleanUp);
    }

    private readonly CompositeDisposable _cleanUp;
    private bool _isExpanded;
    private readonly BasicTypeInfo _basicTypeInfo;
    private bool _isLoaded;

    /// <summary>
    /// Gets or sets a value indicating whether or not the item is expanded.
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;
        set => this.RaiseAndSetIfChanged(ref _isExpanded, value);
    }

    /// <summary>
    /// True only for a node built without a parent, since every child gets a non-empty path.
    /// </summary>
    public bool IsRoot => string.IsNullOrEmpty(OutputPath);

    /// <summary>
    /// Gets a string containing the name of the output.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the path to the output in the runbook.
    /// </summary>
    public string OutputPath { get; }

    /// <summary>
    /// Gets the parent property.
    /// </summary>
    public OutputTypeViewModel? Parent { get; }

    /// <summary>
    /// Gets the properties of the type.
    /// </summary>
    public ReadOnlyObservableCollection<OutputTypeViewModel> Properties => _properties;

    /// <summary>
    /// Gets the full type name of the field.
    /// </summary>
    public string TypeName => _basicTypeInfo.FullName;

    public void Dispose() => _cleanUp.Dispose();
}
