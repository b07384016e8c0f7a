/*
 * Keeps DataContext in step with the view model: activation copies ViewModel into DataContext.
 */
using ReactiveUI;
using ReactiveUI.Wpf;
using Evmeto.RunbookStudio.ViewModels.Automation;

namespace Evmeto.RunbookStudio.Views.Automation
{
    public abstract class RunbookJobParameterViewBase : ReactiveUserControl<RunbookJobParameterViewModel> { }

    /// <summary>
    /// Interaction logic for RunbookJobParameterView.xaml
    /// </summary>
    public partial class RunbookJobParameterView : RunbookJobParameterViewBase
    {
        public RunbookJobParameterView()
        {
            InitializeComponent();

            // The cast requires any new DataContext to be a RunbookJobParameterViewModel or null.
            DataContextChanged += (sender, e) => DataContext = (RunbookJobParameterViewModel)e.NewValue;

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
            });
        }
    }
}
