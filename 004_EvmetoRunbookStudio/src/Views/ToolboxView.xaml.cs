using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Controls.Charts;
using Infragistics.Controls.Menus;
using Infragistics.DragDrop;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Shared;
using ReactiveUI;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views {
    public partial class ToolboxView : IViewFor<ViewModels.AppMenu.ToolboxViewModel> {
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ViewModels.AppMenu.ToolboxViewModel), typeof(ToolboxView));

        object IViewFor.ViewModel {
            get {
                return ViewModel;
            }
            set {
                ViewModel = (ViewModels.AppMenu.ToolboxViewModel) value;
            }
        }

        public ViewModels.AppMenu.ToolboxViewModel? ViewModel {
            get {
                return (ViewModels.AppMenu.ToolboxViewModel?) GetValue(ViewModelProperty);
            }
            set {
                SetValue(ViewModelProperty, value);
            }
        }

        public ToolboxView() {
            InitializeComponent();

            // Keeps ViewModel in step with a DataContext set from outside; any other context type
            // clears ViewModel.
            DataContextChanged += delegate(object s, DependencyPropertyChangedEventArgs e) {
                                      ViewModel = e.NewValue as ViewModels.AppMenu.ToolboxViewModel;
                                  };

            this.WhenActivated(d => {
                                   this.WhenAnyValue(x => x.ViewModel)
                                       .BindTo(this, x => x.DataContext)
                                       .DisposeWith(d);

                                   // The tree's items come from the view model's Children,
                                   // rendered by the NodeLayout template declared in the XAML.
                                   this.OneWayBind(ViewModel, vm => vm.Children, v => v.ResourceTree.ItemsSource)
                                       .DisposeWith(d);

                                   this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchText.Text)
                                       .DisposeWith(d);
                               });
        }

        /// <summary>
        /// A right click makes the node under the mouse the active one, so the context menu opens
        /// for that node.
        /// </summary>
        private void ResourceTree_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e) {
            if ((e.OriginalSource as Visual).FindAncestor(x => x is XamDataTreeNode) is XamDataTreeNode node) {
                node.IsSelected = true;
            }
        }

        /// <summary>
        /// The menu is rebuilt each time it opens, for the active node; a node without commands
        /// gets no menu.
        /// </summary>
        private void NodeContextMenu_OnOpening(object sender, OpeningEventArgs e) {
            var builder = new ContextMenuBuilder(NodeContextMenu).Clear();

            switch (ResourceTree.ActiveDataItem) {
                case PowerShellCommandViewModel command:
                    builder.AddMenuItem("Add to favorites", command.AddToFavorites);
                    break;
                case FavoriteActivityViewModel favorite:
                    builder.AddMenuItem("Remove from favorites", favorite.RemoveFromFavorites);
                    break;
            }
        }

        private void DragSource_Drop(object? sender, DropEventArgs e) {
            // Only respond to drops on the runbook design surface
            if (e.DropTarget is not XamDiagram designSurface) { return; }

            // We've had to use a ghost of the original element so the list item doesn't get greyed out on drag,
            // so we need to go a bit further to get the underlying source item
            if (e.DragSource is not FrameworkElement dragSourceElement) { return; }

            // The template sets each element's DataContext to the node's Data, so this reaches the
            // activity item itself; items that cannot create activities are ignored.
            if (dragSourceElement.DataContext is not IRunbookActivityFactory factory) { return; }

            // When dropping, the resulting command should be given the position of the drag cursor, not the drag ghost
            var originalDropLocation = e.GetPosition(designSurface);
            // Shifts the point by ten units up and left before conversion, so the activity lands
            // at the cursor and not at the ghost's corner.
            originalDropLocation.Offset(-10, -10);
            // The diagram command expects world coordinates, so the viewport point is converted
            // after the offset is applied.
            var translatedDropLocation = designSurface.ViewportToWorld(originalDropLocation);

            // InvokeCommand runs AddToRunbook only when it can execute, so a disabled factory
            // quietly drops the request.
            Observable.Return(translatedDropLocation).InvokeCommand(factory, x => x.AddToRunbook);
        }
    }
}
