/*
 * Code-behind for a tree of automation resources that lets the user act on them. The view model is
 * taken from the DataContext, and while the view is active the tree's items, the search box and
 * its clear button are bound to it. The tree's selected items are bound to SelectedDataItems.
 * Enter, Delete and double-click run commands of the active data item when it supports them. The
 * right-click context menu is rebuilt on each opening from the active item's type.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using EnsureThat;
using Infragistics.Controls.Menus;
using ReactiveUI;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    /// Non-generic subclass of the generic ReactiveUserControl, giving the XAML of CloudView a
    /// concrete base type to name.
    /// </summary>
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
            // The as-cast gives null for any other DataContext, which clears ViewModel.
            DataContextChanged += (_, e) => ViewModel = e.NewValue as ViewModels.Automation.CloudViewModel;
            // The active node is the view model's ActiveItem, which opens the node's task screen; the
            // view model's SelectedDataItems selects a node in the tree.
            ResourceTree.ActiveNodeChanged += (_, e) =>
            {
                // Nodes whose data is not a ResourceViewModel, and changes made before a view
                // model is set, are ignored, leaving ActiveItem as it was.
                if (ViewModel is not null && e.NewActiveTreeNode?.Data is ViewModels.ResourceViewModel item)
                {
                    ViewModel.ActiveItem = item;
                }
            };
            // Set once, outside activation; with no Source the binding resolves against the
            // control's DataContext, which the activation block keeps equal to ViewModel.
            ResourceTree.SetBinding(XamDataTree.SelectedDataItemsProperty, new Binding(nameof(CloudViewModel.SelectedDataItems)));
            // Each subscription handed to d is disposed when the view deactivates and is recreated
            // on the next activation.
            this.WhenActivated(d =>
            {
                // Pushes every ViewModel change into DataContext so the XAML bindings and the
                // SelectedDataItems binding see the same object.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                d(this.OneWayBind(ViewModel, vm => vm.Children, v => v.ResourceTree.ItemsSource));
                // Two-way: typing updates SearchText, and changes to SearchText from the view
                // model update the box.
                d(this.Bind(ViewModel, vm => vm.SearchText, v => v.SearchBox.Text));
                d(this.BindCommand(ViewModel, vm => vm.ClearSearchText, v => v.ClearSearchButton));
            });
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Throws when e is null instead of failing inside the switch.
            Ensure.Any.IsNotNull(e, nameof(e));

            // The when guards mean Enter or Delete on an item without the matching capability
            // falls to default, so the base control still handles the key.
            switch (e.Key)
            {
                // Enter: Update (edit) - edit the selected resource
                case Key.Enter when ResourceTree.ActiveDataItem is ViewModels.IEnableUpdate updatable:
                    // ReactiveCommand.Execute returns a cold observable; Subscribe is what starts
                    // the command, and its result is ignored.
                    updatable.Update.Execute().Subscribe();
                    break;

                // Delete: delete the selected resource
                case Key.Delete when ResourceTree.ActiveDataItem is ViewModels.IEnableDelete deletable:
                    deletable.Delete.Execute().Subscribe();
                    break;

                default:
                    base.OnKeyDown(e);
                    break;
            }
        }

        /// <summary>
        /// Static because it only touches the event arguments.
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
                // Runs the same IEnableUpdate command that Enter runs in OnKeyDown.
                updateable.Update.Execute().Subscribe();
            }
        }

        private void ResourceTree_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// A right click makes the node under the mouse the active one, so the context menu opens
        /// for that node.
        /// </summary>
        private void ResourceTree_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // FindAncestor is given a predicate matching XamDataTreeNode; when no node is found
            // the click selects nothing.
            if ((e.OriginalSource as Visual).FindAncestor(x => x is XamDataTreeNode) is XamDataTreeNode node)
            {
                node.IsSelected = true;
            }
        }

        /// <summary>
        /// The menu is rebuilt each time it opens, for the active node, from the commands its view
        /// model offers. A node without commands gets no menu.
        /// </summary>
        private void NodeContextMenu_OnOpening(object sender, OpeningEventArgs e)
        {
            // Clear removes the items built for the previous opening, so entries from another node
            // type never carry over.
            var builder = new ContextMenuBuilder(NodeContextMenu).Clear();

            // Each case lists the commands its concrete view model type exposes, with separators
            // grouping related actions.
            switch (ResourceTree.ActiveDataItem)
            {
                // Subscriptions and automation accounts share the synchronization, licence and
                // collapse items; only subscriptions add Copy subscription ID.
                case SubscriptionViewModel subscription:
                    builder.AddMenuItem("Enable synchronization", subscription.Enable);
                    builder.AddMenuItem("Disable synchronization", subscription.Disable);
                    builder.AddSeparator();
                    builder.AddMenuItem("Update licence keys", subscription.UpdateLicenseKeys);
                    builder.AddMenuItem("Copy subscription ID", subscription.CopySubscriptionId);
                    builder.AddSeparator();
                    builder.AddMenuItem("Collapse all", subscription.CollapseAll);
                    break;

                case AutomationAccountViewModel account:
                    builder.AddMenuItem("Enable synchronization", account.Enable);
                    builder.AddMenuItem("Disable synchronization", account.Disable);
                    builder.AddSeparator();
                    builder.AddMenuItem("Update licence keys", account.UpdateLicenseKeys);
                    builder.AddSeparator();
                    builder.AddMenuItem("Collapse all", account.CollapseAll);
                    break;

                // Collection nodes offer creation of a new member; connections also offer a
                // licence key update for the collection.
                case AutomationCertificateCollectionViewModel certificates:
                    builder.AddMenuItem("New certificate", certificates.Create);
                    break;

                case AutomationConnectionCollectionViewModel connections:
                    builder.AddMenuItem("New connection", connections.Create);
                    builder.AddSeparator();
                    builder.AddMenuItem("Update licence keys", connections.UpdateLicenseKeys);
                    break;

                case AutomationCredentialCollectionViewModel credentials:
                    builder.AddMenuItem("New credential", credentials.Create);
                    break;

                case AutomationScheduleCollectionViewModel schedules:
                    builder.AddMenuItem("New schedule", schedules.Create);
                    break;

                case AutomationVariableCollectionViewModel variables:
                    builder.AddMenuItem("New variable", variables.Create);
                    break;

                case AutomationRunbookViewModel runbook:
                    builder.AddMenuItem("Open", runbook.OpenRunbook);
                    builder.AddMenuItem("Open draft", runbook.OpenRunbookDraft);
                    builder.AddSeparator();
                    builder.AddMenuItem("Start", runbook.StartJob);
                    builder.AddMenuItem("Test", runbook.StartTestJob);
                    builder.AddMenuItem("Publish", runbook.PublishRunbook);
                    builder.AddMenuItem("Schedule", runbook.ScheduleRunbook);
                    builder.AddSeparator();
                    builder.AddMenuItem("Edit tags", runbook.EditTags);
                    builder.AddMenuItem("Add to runbook", runbook.AddToRunbook);
                    builder.AddSeparator();
                    // The Del text matches the Delete key that OnKeyDown handles for items
                    // implementing IEnableDelete.
                    builder.AddMenuItem("Delete", runbook.Delete).WithInputGesture("Del");
                    break;

                case AutomationCertificateViewModel certificate:
                    // Shows Enter, the key OnKeyDown maps to Update on items implementing
                    // IEnableUpdate.
                    builder.AddMenuItem("Edit", certificate.Update).WithInputGesture("Enter");
                    builder.AddMenuItem("Add to runbook", certificate.AddToRunbook);
                    builder.AddSeparator();
                    builder.AddMenuItem("Download", certificate.Download);
                    builder.AddMenuItem("Upload", certificate.Upload);
                    builder.AddSeparator();
                    builder.AddMenuItem("Delete", certificate.Delete).WithInputGesture("Del");
                    break;

                case AutomationConnectionViewModel connection:
                    builder.AddMenuItem("Edit", connection.Update).WithInputGesture("Enter");
                    builder.AddMenuItem("Add to runbook", connection.AddToRunbook);
                    builder.AddSeparator();
                    builder.AddMenuItem("Download", connection.Download);
                    builder.AddMenuItem("Upload", connection.Upload);
                    // Connections are the only single-item case with a per-item licence key
                    // update.
                    builder.AddMenuItem("Update licence key", connection.UpdateLicenseKey);
                    builder.AddSeparator();
                    builder.AddMenuItem("Delete", connection.Delete).WithInputGesture("Del");
                    break;

                case AutomationCredentialViewModel credential:
                    builder.AddMenuItem("Edit", credential.Update).WithInputGesture("Enter");
                    builder.AddMenuItem("Add to runbook", credential.AddToRunbook);
                    builder.AddSeparator();
                    builder.AddMenuItem("Download", credential.Download);
                    builder.AddMenuItem("Upload", credential.Upload);
                    builder.AddSeparator();
                    builder.AddMenuItem("Delete", credential.Delete).WithInputGesture("Del");
                    break;

                case AutomationScheduleViewModel schedule:
                    builder.AddMenuItem("Edit", schedule.Update).WithInputGesture("Enter");
                    builder.AddMenuItem("Add to runbook", schedule.AddToRunbook);
                    builder.AddSeparator();
                    // Among the single-item cases, only schedules get Enable and Disable entries.
                    builder.AddMenuItem("Enable", schedule.Enable);
                    builder.AddMenuItem("Disable", schedule.Disable);
                    builder.AddSeparator();
                    builder.AddMenuItem("Download", schedule.Download);
                    builder.AddMenuItem("Upload", schedule.Upload);
                    builder.AddSeparator();
                    builder.AddMenuItem("Delete", schedule.Delete).WithInputGesture("Del");
                    break;

                case AutomationVariableViewModel variable:
                    builder.AddMenuItem("Edit", variable.Update).WithInputGesture("Enter");
                    // Variables get two insertion entries: AddToRunbook, labelled for reading the
                    // variable, and SetVariable for writing it.
                    builder.AddMenuItem("Add Get-AutomationVariable to runbook", variable.AddToRunbook);
                    builder.AddMenuItem("Add Set-AutomationVariable to runbook", variable.SetVariable);
                    builder.AddSeparator();
                    builder.AddMenuItem("Download", variable.Download);
                    builder.AddMenuItem("Upload", variable.Upload);
                    builder.AddSeparator();
                    builder.AddMenuItem("Delete", variable.Delete).WithInputGesture("Del");
                    break;
            }
        }
    }
}
