/*
 * Connects a job-streams panel to its view model. Four toggle buttons filter the output, verbose,
 * error and warning streams with two-way bindings. Each button is hidden while its stream count is
 * zero, and its caption shows the count, or "0 of N" while that stream is filtered out. All
 * bindings are set up when the control activates. Enter or double-click runs the stream-details
 * command of the list's active row.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Input;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation;

public partial class RunbookJobStreamsView : ReactiveUserControl<RunbookJobStreamsViewModel>
{
    public RunbookJobStreamsView()
    {
        InitializeComponent();
        // The bindings registered with cleanUp are disposed when the control deactivates and are
        // set up again when it is next activated.
        this.WhenActivated(cleanUp =>
        {
            // Copies ViewModel into DataContext, so bindings declared in XAML see the same view
            // model as these code bindings.
            this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext).DisposeWith(cleanUp);
            // Two-way: toggling the button writes the flag to the view model, and a change in the
            // view model updates the checked state.
            this.Bind(ViewModel, vm => vm.ShowOutputStreams, v => v.ShowOutputStreamsButton.IsChecked).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.ShowVerboseStreams, v => v.ShowVerboseStreamsButton.IsChecked).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.ShowErrorStreams, v => v.ShowErrorStreamsButton.IsChecked).DisposeWith(cleanUp);
            this.Bind(ViewModel, vm => vm.ShowWarningStreams, v => v.ShowWarningStreamsButton.IsChecked).DisposeWith(cleanUp);

            // A stream type with no entries hides its button entirely, and any nonzero count shows
            // it.
            this.OneWayBind(ViewModel, vm => vm.OutputCount, v => v.ShowOutputStreamsButton.Visibility,
                x => x == 0 ? Visibility.Collapsed : Visibility.Visible).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.VerboseCount, v => v.ShowVerboseStreamsButton.Visibility,
                x => x == 0 ? Visibility.Collapsed : Visibility.Visible).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.WarningCount, v => v.ShowWarningStreamsButton.Visibility,
                x => x == 0 ? Visibility.Collapsed : Visibility.Visible).DisposeWith(cleanUp);
            this.OneWayBind(ViewModel, vm => vm.ErrorCount, v => v.ShowErrorStreamsButton.Visibility,
                x => x == 0 ? Visibility.Collapsed : Visibility.Visible).DisposeWith(cleanUp);

            // The caption is recomputed whenever either the count or the toggle changes. For
            // example, a count of 3 reads "3 Errors" when shown and "0 of 3 Errors" when hidden. A
            // count of 1 uses the singular form.
            this.WhenAnyValue(x => x.ViewModel.ErrorCount, x => x.ViewModel.ShowErrorStreams, (count, showing) =>
                {
                    switch (count)
                    {
                        case 0:
                            return "0 Errors";
                        case 1:
                            return showing ? "1 Error" : "0 of 1 Error";
                        default:
                            return showing ? $"{count} Errors" : $"0 of {count} Errors";
                    }
                })
                .BindTo(this, x => x.ShowErrorStreamsButton.Text);

            this.WhenAnyValue(x => x.ViewModel.OutputCount, x => x.ViewModel.ShowOutputStreams, (count, showing) =>
                {
                    switch (count)
                    {
                        case 0:
                            return "0 Outputs";
                        case 1:
                            return showing ? "1 Output" : "0 of 1 Output";
                        default:
                            return showing ? $"{count} Outputs" : $"0 of {count} Outputs";
                    }
                })
                .BindTo(this, x => x.ShowOutputStreamsButton.Text);

            this.WhenAnyValue(x => x.ViewModel.WarningCount, x => x.ViewModel.ShowWarningStreams, (count, showing) =>
                {
                    switch (count)
                    {
                        case 0:
                            return "0 Warnings";
                        case 1:
                            return showing ? "1 Warning" : "0 of 1 Warning";
                        default:
                            return showing ? $"{count} Warnings" : $"0 of {count} Warnings";
                    }
                })
                .BindTo(this, x => x.ShowWarningStreamsButton.Text);

            // Verbose has no separate singular case because the word is the same, so a count of 1
            // that is hidden reads "0 of 1 Verbose".
            this.WhenAnyValue(x => x.ViewModel.VerboseCount, x => x.ViewModel.ShowVerboseStreams, (count, showing) =>
                {
                    switch (count)
                    {
                        case 0:
                            return "0 Verbose";
                        default:
                            return showing ? $"{count} Verbose" : $"0 of {count} Verbose";
                    }
                })
                .BindTo(this, x => x.ShowVerboseStreamsButton.Text);
        });
    }

    private void JobStreams_OnKeyDown(object sender, KeyEventArgs e)
    {
        // Enter and double-click share the same action; the key event is left unhandled.
        if (e.Key == Key.Enter)
        {
            ShowActiveStreamDetails();
        }
    }

    /// <summary>
    /// Runs the same action as Enter, using whichever row is active when the event fires.
    /// </summary>
    private void JobStreams_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        ShowActiveStreamDetails();
    }

    private void ShowActiveStreamDetails()
    {
        // With no active row nothing runs; a failure is left to the command's ThrownExceptions.
        (JobStreams.ActiveDataItem as JobStreamViewModel)?.ShowStreamDetails.Execute().Subscribe(_ => { }, _ => { });
    }
}
