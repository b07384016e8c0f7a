/*
 * Hosts the main ribbon window. It takes its ShellViewModel from DataContext and, while activated,
 * binds the side panes, status bar, Azure and Git selectors and ribbon commands to it. Open
 * documents are mirrored into dock panes through a change-set pipeline, and the active document
 * flows both ways through a selected-document behaviour attached to the document host. The active
 * document also becomes the data context of the runbook ribbon group and decides whether the
 * graphical-editing buttons show. The saved window placement is restored at startup; when the
 * window is closing, the placement is stored, options are saved and the document manager decides
 * whether the close goes ahead.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using DynamicData;
using DynamicData.Binding;
using Infragistics.Windows.Controls.Events;
using Infragistics.Windows.DockManager;
using Infragistics.Windows.DockManager.Events;
using Infragistics.Windows.Ribbon;
using Infragistics.Windows.Ribbon.Events;
using Evmeto.RunbookStudio.Behaviors;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Models.Team;
using Evmeto.RunbookStudio.ViewModels;
using Evmeto.RunbookStudio.ViewModels.AppMenu;
using Evmeto.RunbookStudio.ViewModels.Runbook;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    /// Interaction logic for ShellView.xaml
    /// </summary>
    public partial class ShellView : XamRibbonWindow, IViewFor<ShellViewModel>
    {
        /// <summary>
        /// Created with the window; its ActiveDocument is the view-side end of the two-way
        /// active-document binding and is matched against each pane's Content.
        /// </summary>
        private readonly DocumentContentHostSelectedDocumentBehavior _documentBehavior = new();

        public ShellView()
        {
            InitializeComponent();
            // Attached right after InitializeComponent, because DocumentHost exists only once the
            // XAML is loaded, and before activation sets up the ActiveDocument binding.
            _documentBehavior.Attach(DocumentHost);

            // Setting DataContext is what supplies the view model; a null DataContext gives a null
            // ViewModel, and an object of another type makes the cast throw InvalidCastException.
            this.DataContextChanged += (_, e) => ViewModel = (ShellViewModel)e.NewValue;

            this.WhenActivated(d =>
            {
                // Copies ViewModel back into DataContext, so XAML bindings see the same object
                // when ViewModel is set through IViewFor instead; setting an equal value raises no
                // further change, so the two paths don't loop.
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));

                d(this.OneWayBind(ViewModel, vm => vm.RightSidePane, v => v.RightSidePane.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.LeftSidePane, v => v.LeftSidePane.ViewModel));

                // OnActiveDocumentChanged runs before the document becomes RunbookGroup's
                // DataContext, so button visibility is updated for each new active document,
                // including null when no document is open.
                d(this.WhenAnyValue(x => x.ViewModel.DocumentManager.ActiveDocument).Do(OnActiveDocumentChanged).BindTo(this, x => x.RunbookGroup.DataContext));

                // Each open document gets a pane in the document area, and the active document
                // follows the selected pane both ways.
                d(this.WhenAnyValue(x => x.ViewModel.Documents).WhereNotNull().Select(x => x.ToObservableChangeSet()).Switch()
                      .Transform(CreateDocumentPane)
                      .OnItemAdded(x => DocumentTabs.Items.Add(x))
                      .OnItemRemoved(x => DocumentTabs.Items.Remove(x))
                      .Subscribe());
                // Two-way: selecting a pane updates the manager's ActiveDocument, and setting
                // ActiveDocument in code selects the pane whose Content is that document.
                d(this.Bind(ViewModel, vm => vm.DocumentManager.ActiveDocument, v => v._documentBehavior.ActiveDocument));
                d(this.OneWayBind(ViewModel, vm => vm.StatusBar, v => v.StatusBar.ViewModel));

                d(this.OneWayBind(ViewModel,vm => vm.AutomationAccounts, v => v.AutomationAccount.ItemsSource));
                d(this.OneWayBind(ViewModel,vm => vm.Subscriptions, v => v.Subscription.ItemsSource));
                // The selector's Value is untyped, so the view-to-model conversion casts; the
                // nullable cast lets a cleared selection become null rather than throw.
                d(this.Bind(ViewModel,vm => vm.AzureService.ActiveAutomationAccount, v => v.AutomationAccount.Value, x => x, x => (AutomationAccount?)x));
                d(this.Bind(ViewModel,vm => vm.AzureService.ActiveSubscription, v => v.Subscription.Value, x => x, x => (Subscription?)x));
                d(this.BindCommand(ViewModel, vm => vm.ConnectAzure, v => v.ConnectAzure));
                d(this.BindCommand(ViewModel, vm => vm.DisconnectAzure, v => v.DisconnectAzure));
                // Connect and Disconnect are shown as an exclusive pair: when signed in, only
                // Disconnect is visible; when signed out, only Connect is visible.
                d(this.OneWayBind(ViewModel,vm => vm.AzureService.IsSignedIn, v => v.ConnectAzure.Visibility, x => x ? Visibility.Collapsed : Visibility.Visible));
                d(this.OneWayBind(ViewModel,vm => vm.AzureService.IsSignedIn, v => v.DisconnectAzure.Visibility, x => x ? Visibility.Visible : Visibility.Collapsed));


                d(this.OneWayBind(ViewModel, vm => vm.ProductInformation, v => v.ProductInformationMenu.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.AccountMenu, v => v.AccountMenu.ViewModel));

                d(this.BindCommand(ViewModel, vm => vm.SmartConnections, v => v.SmartConnectionsMenuItem));

                d(this.OneWayBind(ViewModel, vm => vm.NewRunbookMenu, v => v.NewRunbookMenu.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.OpenMenu, v => v.OpenMenu.ViewModel));
                d(this.OneWayBind(ViewModel, vm => vm.TeamMenu, v => v.TeamMenu.ViewModel));
                d(this.BindCommand(ViewModel, vm => vm.CloseAll, v => v.CloseAllMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Options, v => v.OptionsMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.SaveAll, v => v.SaveAllMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Open, v => v.OpenRunbookButton));
                d(this.BindCommand(ViewModel, vm => vm.SaveAs, v => v.SaveAsMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Close, v => v.CloseMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Save, v => v.SaveMenuItem));
                d(this.BindCommand(ViewModel, vm => vm.Save, v => v.SaveRunbookButton));

                // No converter lambda is given, so the supplied type converter turns the boolean
                // into the tab's Visibility.
                d(this.OneWayBind(ViewModel, vm => vm.IsVersionControlEnabled, v => v.VersionControlTab.Visibility, null, new BooleanToVisibilityTypeConverter()));
                d(this.OneWayBind(ViewModel,vm => vm.TeamRepositories, v => v.TeamRepositorySelector.ItemsSource));
                d(this.OneWayBind(ViewModel,vm => vm.Branches, v => v.BranchSelector.ItemsSource));
                d(this.OneWayBind(ViewModel,vm => vm.Profiles, v => v.GitProfiles.ItemsSource));

                d(this.Bind(ViewModel,vm => vm.ActiveProfile, v => v.GitProfiles.SelectedItem));
                // These casts are to non-nullable types; a Value of any other type throws
                // InvalidCastException when written back.
                d(this.Bind(ViewModel,vm => vm.ActiveRepository, v => v.TeamRepositorySelector.Value, x => x, x => (GitRepository)x));
                d(this.Bind(ViewModel,vm => vm.ActiveBranch, v => v.BranchSelector.Value, x => x, x => (GitBranch)x));

                d(this.BindCommand(ViewModel, vm => vm.AddGitProfile, v => v.AddProfileButton));
                d(this.BindCommand(ViewModel, vm => vm.OpenRepository, v => v.OpenRepositoryButton));
                d(this.BindCommand(ViewModel, vm => vm.CloseRepository, v => v.CloseRepositoryButton));
                d(this.BindCommand(ViewModel, vm => vm.CloneRepository, v => v.CloneRepositoryButton));
                d(this.BindCommand(ViewModel, vm => vm.InitRepository, v => v.InitRepositoryButton));
                d(this.BindCommand(ViewModel, vm => vm.ShowGitHistory, v => v.GitHistoryButton));

                d(this.BindCommand(ViewModel, vm => vm.AddGitProfile, v => v.AddProfileButton));

                d(this.BindCommand(ViewModel, vm => vm.Branch, v => v.BranchButton));
                d(this.BindCommand(ViewModel, vm => vm.Pop, v => v.PopStashButton));
                d(this.BindCommand(ViewModel, vm => vm.Stash, v => v.StashButton));
                d(this.BindCommand(ViewModel, vm => vm.Pull, v => v.PullButton));
                d(this.BindCommand(ViewModel, vm => vm.Push, v => v.PushButton));

                // Example: a RemoteName of "origin" gives the tooltip "Push origin"; a null or
                // empty remote name gives plain "Push".
                d(this.OneWayBind(ViewModel, vm => vm.ActiveBranch.RemoteName, v => v.PushButton.ToolTip, x => string.IsNullOrEmpty(x) ? "Push" : "Push " + x));
                d(this.OneWayBind(ViewModel, vm => vm.ActiveBranch.RemoteName, v => v.PullButton.ToolTip, x => string.IsNullOrEmpty(x) ? "Pull" : "Pull " + x));

                // The window title follows the view model's DisplayName.
                d(this.OneWayBind(ViewModel, vm => vm.DisplayName, v => v.Title));
            });
        }

        #region IViewFor<ShellViewModel>

        /// <summary>
        /// Routes the untyped IViewFor property to the typed one; assigning anything but a
        /// ShellViewModel throws on the cast.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ShellViewModel)value;
        }

        /// <summary>
        /// A dependency property backs ViewModel, so both WhenAnyValue and WPF bindings observe
        /// changes to it.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(nameof(ViewModel), typeof(ShellViewModel), typeof(ShellView));

        public ShellViewModel ViewModel
        {
            get => (ShellViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        #endregion

        /// <summary>
        /// Runs once the window handle exists but before the window is first shown, so the saved
        /// placement applies before it appears; with no view model or no saved placement, the
        /// default position stays.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            if (ViewModel is null || string.IsNullOrEmpty(ViewModel.UserOptions.ShellPlacement))
            {
                return;
            }

            WindowPlacement.SetPlacement(this, ViewModel.UserOptions.ShellPlacement);
        }

        /// <summary>
        /// The pane's Content is the document itself, which is what the selected-document
        /// behaviour matches panes on; the template shows the document's view.
        /// </summary>
        private ContentPane CreateDocumentPane(IDocumentViewModel document)
        {
            var pane = new ContentPane { Content = document, ContentTemplate = (DataTemplate)Resources["DocumentTemplate"] };
            // The header is bound to the document rather than copied, so later DisplayName changes
            // update the tab text.
            pane.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(document.DisplayName)) { Source = document });
            // Each pane gets its own context menu whose items call members of this pane's
            // document, not of the active one.
            var menu = new ContextMenuBuilder();
            menu.AddMenuItem("Close", document.Close);
            menu.AddMenuItem("Close All But This", document.CloseAllButThis);
            menu.AddMenuItem("Copy File Path", document.CopyFilePathToClipboard);
            menu.AddMenuItem("Open Folder Location", document.OpenFolderLocation);
            Infragistics.Controls.Menus.ContextMenuService.SetManager(pane, new Infragistics.Controls.Menus.ContextMenuManager { ContextMenu = menu.ContextMenu });
            return pane;
        }

        /// <summary>
        /// Only ShowPaneNavigator, matched by exact ordinal name, is cancelled, so the dock
        /// manager's pane navigator never opens; every other command proceeds.
        /// </summary>
        private void DockManager_OnExecutingCommand(object sender, ExecutingCommandEventArgs e)
        {
            if (e.Command.Name.Equals("ShowPaneNavigator", StringComparison.Ordinal))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The arrange, scale-to-fit and stroke-colour controls show only for graphical runbooks;
        /// any other document, or null, collapses all three.
        /// </summary>
        private void OnActiveDocumentChanged(IDocumentViewModel document)
        {
            if (document is IGraphicalRunbookViewModel)
            {
                ArrangeButton.Visibility = Visibility.Visible;
                ScaleToFitButton.Visibility = Visibility.Visible;
                StrokeColorMenuItem.Visibility = Visibility.Visible;
            }
            else
            {
                ArrangeButton.Visibility = Visibility.Collapsed;
                ScaleToFitButton.Visibility = Visibility.Collapsed;
                StrokeColorMenuItem.Visibility = Visibility.Collapsed;
            }
        }

        private void ShellView_OnClosed(object sender, EventArgs e)
        {
            // Shutdown is requested only after DisconnectAzure's observable emits a value; with a
            // null view model nothing runs here.
            ViewModel?.DisconnectAzure.Execute().Subscribe(_ => System.Windows.Application.Current.Shutdown());
        }

        private void StrokeColor_OnItemClicked(object sender, GalleryItemEventArgs e)
        {
            // Gallery items carry their colour in Tag; an item without a Color does nothing.
            if (e.Item.Tag is not Color colour)
            {
                return;
            }

            // Stroke colour applies only when the active document is a graphical runbook.
            if (ViewModel?.DocumentManager.ActiveDocument is not IGraphicalRunbookViewModel activeDocument)
            {
                return;
            }

            // Returns early when nothing is selected, leaving every element unchanged.
            if (activeDocument.SelectedElements.Length == 0)
            {
                return;
            }

            // Each selected element is cast to IRunbookElementViewModel before its StrokeColor is
            // set; an element not implementing it makes the cast throw.
            foreach (var element in activeDocument.SelectedElements)
            {
                ((IRunbookElementViewModel)element).StrokeColor = colour;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (ViewModel is not null)
            {
                // Save setting before any longer running commands which block this thread
                ViewModel.UserOptions.ShellPlacement = WindowPlacement.GetPlacement(this);
            }

            // Options are saved even if the close is cancelled below, so the stored placement
            // reflects the latest close attempt.
            ViewModel?.UserOptions.Save();

            // The manager answers through a callback, and a false answer cancels the close;
            // e.Cancel is read after Closing returns, so only an answer given during this call can
            // stop it.
            ViewModel?.DocumentManager.CanClose(canClose => { e.Cancel = !canClose; });
        }
    }
}
