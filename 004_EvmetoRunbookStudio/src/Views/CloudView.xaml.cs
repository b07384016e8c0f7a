using System;
using System.Windows;
using System.Windows.Input;
using EnsureThat;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    public abstract class CloudViewBase : ReactiveUserControl<ViewModels.Automation.CloudViewModel>
    {
    }

    /// <summary>
    ///     Interaction logic for CloudView.xaml
    /// </summary>
    public partial class CloudView : CloudViewBase
    {
        public CloudView()
        {
            InitializeComponent();
            // Keeps ViewModel in step when the DataContext is set from outside, for example by a
            // parent template.
            DataContextChanged += (_, e) => ViewModel = e.NewValue as ViewModels.Automation.CloudViewModel;
            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Children, v => v.ResourceTree.ItemsSource));
            });
        }

        /// <summary>
        /// Enter edits and Delete removes the active tree item, but only when it supports that
        /// action; any other key, or an item without support, goes to the base handler.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            Ensure.Any.IsNotNull(e, nameof(e));

            switch (e.Key)
            {
                // Enter: Update (edit) - edit the selected resource
                case Key.Enter when ResourceTree.ActiveDataItem is ViewModels.IEnableUpdate updatable:
                    // Execute() is cold, so Subscribe() is what actually runs the command.
                    updatable.Update.Execute().Subscribe();
                    break;

                // Delete: delete the selected resource
                case Key.Delete when ResourceTree.ActiveDataItem is ViewModels.IEnableDelete deleteable:
                    deleteable.Delete.Execute().Subscribe();
                    break;

                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// Clearing the template lets the tree fall back to its default cursor once the drag leaves
        /// it.
        /// </summary>
        private static void ResourceTree_OnDragLeave(object sender, Infragistics.DragDrop.DragDropEventArgs e)
        {
            // Reset DataTrees DragDrop behaviour when dragging outside of DataTree
            e.DropNotAllowedCursorTemplate = null;
        }

        private void ResourceTree_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only open if the double-click was over an actual item, not the empty area
            if (ResourceTree.ActiveNode?.IsMouseOver != true)
            {
                return;
            }

            // Open the component for editing
            if (ResourceTree.ActiveDataItem is ViewModels.IEnableUpdate updateable)
            {
                updateable.Update.Execute().Subscribe();
            }
        }

        private void ResourceTree_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }
    }
}
