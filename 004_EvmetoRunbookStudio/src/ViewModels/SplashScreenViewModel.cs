/*
 * Splash screen view model with a startup status text, first "Starting...", and a version string
 * taken from the executing assembly's file version.
 */
using Evmeto.RunbookStudio.Services;
using ReactiveUI;
using System.Diagnostics;
using System.Reflection;

namespace Evmeto.RunbookStudio.ViewModels
{
    public class SplashScreenViewModel : RunbookStudioScreen
    {
        private string _status;

        public string Status
        {
            get => _status;
            set => this.RaiseAndSetIfChanged(ref _status, value);
        }

        public string Version { get; }

        public SplashScreenViewModel(IMessageService messageService)
            : base(messageService)
        {
            Status = "Starting...";

            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Version = $"{fileVersionInfo.FileMajorPart}.{fileVersionInfo.FileMinorPart}";
        }

    }
}
