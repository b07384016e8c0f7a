/*
 * Code-behind for the default designer view that, while the view is active, mirrors its ViewModel
 * into DataContext so XAML bindings resolve against the view model; the subscription is disposed
 * on deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views
{
    /// <summary>
    ///     Interaction logic for DefaultDesignerView.xaml
    /// </summary>
    public partial class DefaultDesignerView : ReactiveUserControl<ViewModels.DefaultDesignerViewModel>
    {
        public DefaultDesignerView()
        {
            InitializeComponent();

            this.WhenActivated(cleanUp =>
            {
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(cleanUp);
            });
        }
    }
}
