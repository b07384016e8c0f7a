/*
 * Displays the active repository. The view model arrives through DataContext, and while the
 * control is active its working directory feeds a nested host and its children fill the resource
 * tree.
 */
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

using Evmeto.RunbookStudio.ViewModels.VersionControl;

namespace Evmeto.RunbookStudio.Views.VersionControl
{
    /// <summary>
    /// Interaction logic for ActiveRepositoryView.xaml
    /// </summary>
    public partial class ActiveRepositoryView : ReactiveUserControl<ActiveRepositoryViewModel>
    {
        public ActiveRepositoryView()
        {
            InitializeComponent();

            // If the DataContext is any other type, the as cast turns it into a null ViewModel.
            DataContextChanged += (s, e) => ViewModel = e.NewValue as ActiveRepositoryViewModel;

            this.WhenActivated(cleanUp =>
            {
                // Writes the view model back into DataContext, so the two stay in step when
                // ViewModel is set directly.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.WorkingDirectory, v => v.WorkingDirectoryHost.ViewModel)
                    .DisposeWith(cleanUp);

                this.OneWayBind(ViewModel, vm => vm.Children, v => v.ResourceTree.ItemsSource)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
