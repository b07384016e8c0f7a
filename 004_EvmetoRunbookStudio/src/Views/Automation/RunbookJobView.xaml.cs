/*
 * Shows one automation job's details in a window and lets the user act on it. On activation it
 * sets the view model as DataContext and pushes the job's id, runbook, host, times, status,
 * parameters, output streams and exception text into controls one way. It also wires the Stop,
 * Suspend, Resume and Refresh buttons to the view model's commands. Every binding is disposed on
 * deactivation, the view model is disposed when the window closes, and on load a placeholder
 * rich-text document is put into DefaultOutput.
 */
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables.Fluent;
using System.Windows;
using System.Windows.Media;
using Infragistics.Documents.RichText;
using Evmeto.RunbookStudio.Converters;
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.ViewModels.Automation;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Views.Automation
{
    /// <summary>
    /// Interaction logic for RunbookJobView.xaml
    /// </summary>
    public partial class RunbookJobView : ReactiveWindow<AutomationJobViewModel>
    {
        public RunbookJobView()
        {
            InitializeComponent();

            // Bindings made here live only while the window is active; each one is added to
            // CleanUp, so deactivation disposes them all.
            this.WhenActivated((CleanUp) =>
            {
                // Setting DataContext from ViewModel lets plain XAML bindings in the markup
                // resolve against the same view model, and keeps following it if ViewModel is
                // replaced.
                this.WhenAnyValue(x => x.ViewModel)
                    .BindTo(this, x => x.DataContext)
                    .DisposeWith(CleanUp);

                this.OneWayBind(ViewModel, vm => vm.JobId, v => v.JobIdTextBlock.Text)
                    .DisposeWith(CleanUp);

                this.OneWayBind(ViewModel, vm => vm.RunbookName, v => v.RunbookTextBlock.Text)
                    .DisposeWith(CleanUp);

                this.OneWayBind(ViewModel, vm => vm.RunOn, v => v.RanOnTextBlock.Text)
                    .DisposeWith(CleanUp);

                // The converter turns the DateTime into the displayed text; LastUpdateTime below
                // uses a separate instance of the same converter.
                this.OneWayBind(ViewModel, vm => vm.CreatedTime, v => v.CreatedTextBlock.Text, new DateTimeToStringConverter())
                    .DisposeWith(CleanUp);

                this.OneWayBind(ViewModel, vm => vm.LastUpdateTime, v => v.LastUpdateTextBlock.Text, new DateTimeToStringConverter())
                    .DisposeWith(CleanUp);

                this.OneWayBind(ViewModel, vm => vm.JobStatus, v => v.StatusTextBlock.Text)
                    .DisposeWith(CleanUp);

                // Parameters pass through RunbookJobParameterConverter before being assigned as
                // the grid's DataSource.
                this.OneWayBind(ViewModel, vm => vm.Parameters, v => v.RunbookParameters.DataSource, new RunbookJobParameterConverter())
                    .DisposeWith(CleanUp);

                // Each tab is itself a view; its ViewModel is replaced whenever the job's
                // RunbookOutput or AllStreams changes.
                this.OneWayBind(ViewModel, vm => vm.RunbookOutput, v => v.OutputTab.ViewModel)
                    .DisposeWith(CleanUp);

                this.OneWayBind(ViewModel, vm => vm.AllStreams, v => v.AllLogsTab.ViewModel)
                    .DisposeWith(CleanUp);

                this.OneWayBind(ViewModel, vm => vm.ExceptionDetails, v => v.ExceptionTextBlock.Text)
                    .DisposeWith(CleanUp);

                // BindCommand sets each button's Command, so WPF disables the button whenever the
                // command's CanExecute is false.
                this.BindCommand(ViewModel, vm => vm.Stop, v => v.StopButton)
                    .DisposeWith(CleanUp);

                this.BindCommand(ViewModel, vm => vm.Suspend, v => v.SuspendButton)
                    .DisposeWith(CleanUp);

                this.BindCommand(ViewModel, vm => vm.Resume, v => v.ResumeButton)
                    .DisposeWith(CleanUp);

                this.BindCommand(ViewModel, vm => vm.Refresh, v => v.RefreshButton)
                    .DisposeWith(CleanUp);
            });
        }


        private void OkButton_OnClick (object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// The view model is disposed while the window is closing; the null-conditional covers a
        /// window closed before any ViewModel was set.
        /// </summary>
        private void RunbookJobView_OnClosing (object? sender, CancelEventArgs e)
        {
            ViewModel?.Dispose();
        }

        private void RunbookJobView_OnLoaded ( object sender, RoutedEventArgs e )
        {
            // Add a default message following the job being run.
            CharacterSettings characterSetting = new CharacterSettings();

            // TryFindResource returns null for a missing key, so the cast yields null and Black is
            // used; a resource under that key that is not a Color would make the cast throw.
            characterSetting.Color = new ColorInfo(((Color?)Application.Current.TryFindResource("RichTextDocumentCharacterSettingsDefaultColor")) ?? Colors.Black);
            characterSetting.FontSize = new Extent(10, ExtentUnitType.Point);
            characterSetting.FontSettings = new FontSettings { Ascii = "Consolas" };

            // The background follows the same lookup, falling back to White when the resource is
            // absent.
            RichTextDocument document = new RichTextDocument { RootNode =
            {
                Settings = new DocumentSettings
                {
                    Background = (Color?)Application.Current.TryFindResource("RichTextDocumentBackgroundColor") ?? Colors.White
                }
            }};

            var documentText = new RunNode { Settings = characterSetting };
            documentText.SetText("Output will be displayed when the job is completed. Click refresh to view current output from the job.");

            // The text goes into the body's last paragraph if the new document already has one;
            // otherwise a paragraph is created and appended so the run has a parent.
            var lastParagraph = document.RootNode.Body.ChildNodes.LastOrDefault(x => x is ParagraphNode);

            if (lastParagraph is null)
            {
                lastParagraph = new ParagraphNode();

                document.RootNode.Body.ChildNodes.Add(lastParagraph);
            }

            lastParagraph.ChildNodes.Add(documentText);

            DefaultOutput.Document = document;
        }


        private void Selector_OnSelectionChanged ( object sender, System.Windows.Controls.SelectionChangedEventArgs e )
        {
            // Infragistics does not redraw control *after* it has set the Selected property to true. The call below forces a redraw.
            ApplicationStatus.IsBusy();
        }
    }
}
