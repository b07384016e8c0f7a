/*
 * Edits a runbook's tags in a dialog. The tag list, its selection, the new-name and new-value text
 * boxes and DialogResult are bound to RunbookTagsViewModel, and the OK and discard buttons run its
 * SaveAndClose and DiscardAllChanges commands. Focus is moved to the new-name box shortly after
 * activation, and focusing that box clears the list selection.
 */
using System;
using System.Linq;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;
using ReactiveUI.Wpf;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// A non-generic abstract base gives the XAML-declared partial class a concrete ReactiveWindow
    /// type, since XAML cannot name a generic base directly.
    /// </summary>
    public abstract class RunbookTagsViewBase : ReactiveWindow<RunbookTagsViewModel> { }

    public partial class RunbookTagsView : RunbookTagsViewBase
    {
        public RunbookTagsView()
        {
            InitializeComponent();
            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.SelectedItem, v => v.RunbookTagsList.SelectedItem)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.SaveAndClose, v => v.OkButton)
                    .DisposeWith(cleanUp);

                this.BindCommand(ViewModel, vm => vm.DiscardAllChanges, v => v.DiscardAllChanges)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Tags, v => v.RunbookTagsList.ItemsSource)
                    .DisposeWith(cleanUp);


                this.Bind(ViewModel, vm => vm.NewTagName, v => v.NewNameTextBox.Text)
                    .DisposeWith(cleanUp);

                this.Bind(ViewModel, vm => vm.NewTagValue, v => v.NewValueTextBox.Text)
                    .DisposeWith(cleanUp);

                // The two-way DialogResult binding lets the view model close a window shown with
                // ShowDialog by setting its result.
                this.Bind(ViewModel, vm => vm.DialogResult, v => v.DialogResult)
                    .DisposeWith(cleanUp);

                // WhenAnyValue emits the current SelectedItem at once, so after 100 ms with no
                // further change focus moves to NewNameTextBox; Take(1) ends the subscription
                // after that single move, once per activation.
                this.WhenAnyValue(x => x.ViewModel.SelectedItem)
                    .Throttle(TimeSpan.FromMilliseconds(100), RxApp.MainThreadScheduler)
                    .Take(1)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ =>
                    {
                        FocusManager.SetFocusedElement(this, NewNameTextBox);
                    })
                    .DisposeWith(cleanUp);
            });
        }

        /// <summary>
        /// Clearing SelectedItem flows back through the two-way binding and deselects the list row;
        /// once the focus subscription has fired, this null causes no further focus change.
        /// </summary>
        private void NewNameTextBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            if (ViewModel is null) { return; }
            ViewModel.SelectedItem = null;
        }
    }
}
