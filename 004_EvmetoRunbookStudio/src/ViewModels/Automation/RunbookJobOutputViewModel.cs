using System.Reactive.Linq;
using DynamicData;
using EnsureThat;
using Evmeto.RunbookStudio.Models.Automation;
using Infragistics.Documents.RichText;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Automation;

/// <summary>
/// The output of a job as a document: the text of its output streams, oldest first, one paragraph
/// per line. The document is rebuilt whenever the streams change.
/// </summary>
public sealed class RunbookJobOutputViewModel : ReactiveObject, IRunbookJobOutputViewModel, IDisposable
{
    private readonly IDisposable _subscription;
    private RichTextDocument _jobOutput;

    public RunbookJobOutputViewModel(IObservableCache<AutomationJobStream, string> jobStreams)
    {
        Ensure.Any.IsNotNull(jobStreams, nameof(jobStreams));

        _jobOutput = CreateDocument([]);

        // Only output streams are written; a cache of all streams may be passed in.
        _subscription = jobStreams.Connect(x => x.StreamType == JobStreamType.Output)
            .QueryWhenChanged(query => query.Items.OrderBy(x => x.CreateTime ?? DateTimeOffset.MinValue).ToList())
            .ObserveOn(RxSchedulers.MainThreadScheduler)
            .Subscribe(streams => JobOutput = CreateDocument(streams));
    }

    public RichTextDocument JobOutput
    {
        get => _jobOutput;
        set => this.RaiseAndSetIfChanged(ref _jobOutput, value);
    }

    public void Dispose()
    {
        _subscription.Dispose();
    }

    private static RichTextDocument CreateDocument(IEnumerable<AutomationJobStream> streams)
    {
        var document = new RichTextDocument();

        foreach (var stream in streams)
        {
            foreach (var line in (stream.StreamText ?? string.Empty).Replace("\r\n", "\n").Split('\n'))
            {
                var run = new RunNode();
                run.SetText(line);

                var paragraph = new ParagraphNode();
                paragraph.ChildNodes.Add(run);
                document.RootNode.Body.ChildNodes.Add(paragraph);
            }
        }

        return document;
    }
}
