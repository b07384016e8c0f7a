/*
 * Keeps a user-edited output path and turns each settled edit into an Optional OutputPathInfo in
 * Result. The constructor sets the path first and only then starts observing it, so the initial
 * value is skipped and only later edits, passed through ThrottleUserInput, are wrapped and bound
 * to Result.
 */
using Evmeto.RunbookStudio.Helpers;
using Evmeto.RunbookStudio.Models;
using DynamicData.Kernel;
using ReactiveUI;
using System.Reactive.Linq;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class UserDefinedOutputPathViewModel : ReactiveObject, IInvocationActivityOutputPathViewModel
    {
        private string _outputPath;
        /// <summary>
        /// Stays None until the user edits the path, even when a path was passed in.
        /// </summary>
        private Optional<OutputPathInfo> _result = Optional<OutputPathInfo>.None;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserDefinedOutputPathViewModel"/> class.
        /// </summary>
        public UserDefinedOutputPathViewModel(string path)
        {
            // A null path becomes an empty string, so the bound text is never null.
            OutputPath = path ?? string.Empty;

            this.WhenAnyValue(x => x.OutputPath)
                .Skip(1)
                .ThrottleUserInput()
                .Select(x => Optional<OutputPathInfo>.Create(new OutputPathInfo(x, string.Empty)))
                .BindTo(this, x => x.Result);
        }

        public string OutputPath
        {
            get => _outputPath;
            set => this.RaiseAndSetIfChanged(ref _outputPath, value);
        }

        public Optional<OutputPathInfo> Result
        {
            get => _result;
            set => this.RaiseAndSetIfChanged(ref _result, value);
        }
    }
}
