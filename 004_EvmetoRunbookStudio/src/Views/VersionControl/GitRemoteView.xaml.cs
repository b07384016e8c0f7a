/*
 * Shows one Git remote with its host image and name, and the remote's URL as a tooltip. It
 * provides Fetch, Edit and Remove menu items whose headers include the remote's name. These items
 * are bound to the view model's Fetch, Update and Remove commands.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.ViewModels.VersionControl;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.VersionControl;

public partial class GitRemoteView : ReactiveUserControl<GitRemoteViewModel>
{
    public GitRemoteView()
    {
        InitializeComponent();

        this.WhenActivated(
            cleanup =>
            {
                this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanup);

                // A converter turns the Uri into an ImageSource the Image control can display.
                this.OneWayBind(ViewModel, vm => vm.HostImage, v => v.HostImage.Source, vmToViewConverterOverride: new UriToImageSourceTypeConverter());
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.NameText.Text).DisposeWith(cleanup);
                // The tooltip uses OriginalString, so the URL appears as it was given, not in a
                // normalized form.
                this.OneWayBind(ViewModel, vm => vm.Url, v => v.LayoutRoot.ToolTip, x => x.OriginalString).DisposeWith(cleanup);

                // WPF menu headers treat an underscore as an access-key marker, so the name goes
                // through EscapeUnderscores before prefixing. For example, "origin" becomes "Fetch
                // origin".
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.FetchMenuItem.Header, x => "Fetch " + x.EscapeUnderscores()).DisposeWith(cleanup);
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.EditMenuItem.Header, x => "Edit " + x.EscapeUnderscores()).DisposeWith(cleanup);
                this.OneWayBind(ViewModel, vm => vm.Name, v => v.RemoveMenuItem.Header, x => "Remove " + x.EscapeUnderscores()).DisposeWith(cleanup);

                this.BindCommand(ViewModel, vm => vm.Fetch, v => v.FetchMenuItem);
                this.BindCommand(ViewModel, vm => vm.Update, v => v.EditMenuItem);
                this.BindCommand(ViewModel, vm => vm.Remove, v => v.RemoveMenuItem);
            }
        );
    }
}
