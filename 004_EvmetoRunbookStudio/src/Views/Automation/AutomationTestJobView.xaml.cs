/*
 * A window that runs a test job for a runbook. While it is active it binds parameters, output,
 * streams, the host choice and the start, stop, suspend and resume commands to the view model. It
 * maps the job status to a description text and a colour. On load it fills the default output box
 * with a placeholder rich-text document styled from application resources. Window placement is
 * read from user options when the window source is initialized, and it is written back on closing,
 * when the view model is also disposed.
 */
using Infragistics.Documents.RichText;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Shared.Helpers;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;
using Splat;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ApplicationStatus = Evmeto.RunbookStudio.Helpers.ApplicationStatus;
using WindowPlacement = Evmeto.RunbookStudio.Helpers.WindowPlacement;

namespace Evmeto.RunbookStudio.Views.Automation
{
    [SuppressMessage("ReSharper", "LocalizableElement")]
    public partial class AutomationTestJobView
    {
        public AutomationTestJobView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                d(this.WhenAnyValue(x => x.ViewModel).BindTo(this, x => x.DataContext));
                // The title wraps the runbook name in quotes, so a runbook named Backup gives
                // "Test 'Backup'".
                d(this.OneWayBind(ViewModel,
                    vm => vm.RunbookName,
                    v => v.Title,
                    x => $@"Test '{x}'"));
                // The converter reshapes Parameters into the form the parameter grid takes as its
                // DataSource.
                d(this.OneWayBind(ViewModel,
                    vm => vm.Parameters,
                    v => v.RunbookParameters.DataSource,
                    new RunbookJobParameterConverter()));
                // The output and streams child controls get the view model's sub-view-models as
                // their own ViewModel.
                d(this.OneWayBind(ViewModel,
                    vm => vm.RunbookOutput,
                    v => v.RunbookOutput.ViewModel));
                d(this.OneWayBind(ViewModel,
                    vm => vm.AllStreams,
                    v => v.JobStreams.ViewModel));
                d(this.OneWayBind(ViewModel,
                    vm => vm.Hosts,
                    v => v.RunOn.ItemsSource));
                d(this.BindCommand(ViewModel,
                    vm => vm.StartJob,
                    v => v.StartButton));
                d(this.BindCommand(ViewModel,
                    vm => vm.ViewLastTest,
                    v => v.ViewLastTestButton));
                d(this.BindCommand(ViewModel,
                    vm => vm.RefreshStreams,
                    v => v.RefreshJobStreamsButton));
                d(this.BindCommand(ViewModel,
                    vm => vm.StopJob,
                    v => v.StopButton));
                d(this.BindCommand(ViewModel,
                    vm => vm.SuspendJob,
                    v => v.SuspendButton));
                d(this.BindCommand(ViewModel,
                    vm => vm.ResumeJob,
                    v => v.ResumeButton));
                // This is the only two-way binding, so a host picked in RunOn flows back into the
                // view model's RunOn.
                d(this.Bind(ViewModel,
                    vm => vm.RunOn,
                    v => v.RunOn.SelectedItem));
                // Status drives both the text and its colour through the static selectors
                // StatusMessage and JobStatusBrush.
                d(this.OneWayBind(ViewModel,
                    vm => vm.Status,
                    v => v.JobStatusText.Text,
                    StatusMessage));
                d(this.OneWayBind(ViewModel,
                    vm => vm.Status,
                    v => v.JobStatusText.Foreground,
                    JobStatusBrush));
            });
        }

        /// <summary>
        /// New, activating, running, resuming and completed jobs show green. Failed and
        /// suspend-related states show red. Any other value falls to the default and shows dim
        /// gray.
        /// </summary>
        private static SolidColorBrush JobStatusBrush(JobStatus jobStatus)
        {
            switch (jobStatus)
            {
                case JobStatus.New:
                case JobStatus.Activating:
                case JobStatus.Running:
                case JobStatus.Resuming:
                case JobStatus.Completed:
                    return Brushes.Green;
                case JobStatus.Failed:
                case JobStatus.Suspended:
                case JobStatus.Suspending:
                    return Brushes.Red;
                default:
                    return Brushes.DimGray;
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void RunbookTestJobView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The background comes from the RichTextDocumentBackgroundColor resource. If that
            // resource is missing or is not a Color, the as Color? cast gives null and white is
            // used.
            var document = new RichTextDocument();
            document.RootNode.Settings = new DocumentSettings()
            {
                Background = Application.Current.TryFindResource("RichTextDocumentBackgroundColor") as Color? ?? Colors.White
            };

            // The run uses 10 pt Consolas, with a text colour from a resource that falls back to
            // black.
            var run = new RunNode()
            {
                Settings = new CharacterSettings()
                {
                    Color = new ColorInfo((Application.Current.TryFindResource("RichTextDocumentCharacterSettingsDefaultColor") as Color? ?? Colors.Black)),
                    FontSize = new Extent(10, ExtentUnitType.Point),
                    FontSettings = new FontSettings() { Ascii = "Consolas" }
                }
            };
            run.SetText("Output will be displayed when the job is completed. Click refresh to view current output from the job.");

            // The run goes into the last paragraph of the new document's body, and a paragraph is
            // created when the body has none.
            var block = document.RootNode.Body.ChildNodes.LastOrDefault(x => x is ParagraphNode);
            if (block == null)
            {
                block = new ParagraphNode();
                document.RootNode.Body.ChildNodes.Add(block);
            }
            block.ChildNodes.Add(run);

            // Assigning the document replaces whatever DefaultOutput showed before.
            DefaultOutput.Document = document;
        }

        private void Selector_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            ApplicationStatus.IsBusy();
        }

        private static string StatusMessage(JobStatus jobStatus)
        {
            // A null description becomes an empty string, so the status text is blanked rather
            // than left as null.
            return EnumHelper.GetDescription(jobStatus) ?? string.Empty;
        }

        private void TestJobView_OnClosing(object sender, CancelEventArgs e)
        {
            // The placement is saved before the view model is disposed. ViewModel may already be
            // null, hence the ?. on Dispose.
            Locator.Current.GetService<IUserOptions>().TestRunnerPlacement = WindowPlacement.GetPlacement(this);
            ViewModel?.Dispose();
        }

        /// <summary>
        /// SourceInitialized fires once the window handle exists but before the window is shown, so
        /// the saved placement is applied before the window first appears.
        /// </summary>
        private void TestJobView_OnSourceInitialized(object sender, System.EventArgs e)
        {
            string placement = Locator.Current.GetService<IUserOptions>()?.TestRunnerPlacement;
            // A missing options service or an empty saved placement leaves the default window
            // position.
            if (!string.IsNullOrEmpty(placement))
            {
                WindowPlacement.SetPlacement(this, placement);
            }
        }
    }
}
