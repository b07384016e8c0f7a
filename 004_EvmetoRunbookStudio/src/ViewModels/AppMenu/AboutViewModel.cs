/*
 * Backs the About dialog. It reads the running assembly's file version and loads the license terms
 * from an RTF file under the install directory that the registry records. It also exposes two
 * commands that open a support web page and a third-party notices file through the shell, and both
 * commands pass their exceptions to ShowError from the dialog base.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reactive;
using EnsureThat;
using Infragistics.Documents.RichText;
using Evmeto.RunbookStudio.Services;
using Microsoft.Win32;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.AppMenu;

public class AboutViewModel : DialogWindowBase
{
    public AboutViewModel(IFileService fileService, IMessageService messageService) : base(messageService)
    {
        EnsureArg.IsNotNull(fileService, nameof(fileService));

        // The version comes from the file version resource of the executing assembly; when that
        // resource has no file version, the text "undetermined" is shown instead.
        FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly()
                                                                                              .Location);
        FileVersion = versionInfo.FileVersion is null ? "undetermined" : versionInfo.FileVersion;
        // LicenseTerms always exists, so the view has a document to bind to; it stays empty when
        // the registry value or the license file is missing.
        LicenseTerms = new RichTextDocument();
        // With null as the default, GetValue returns null whether the key or the value is missing,
        // and either case skips loading.
        object installDir = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\Evmeto\Runbook Studio",
                                              "InstallPath",
                                              null);
        if (installDir is not null)
        {
            string licenseFilepath = Path.Combine($"{installDir}", "Doc", "Evmeto EULA May 2018.rtf");
            if (fileService.FileExists(licenseFilepath))
            {
                using Stream licenseFile = fileService.CreateFileStream(licenseFilepath, FileMode.Open, FileAccess.Read);
                LicenseTerms.LoadFromRtf(licenseFile);
            }
        }

        OpenSupportWebPage = ReactiveCommand.Create(() =>
        {
            // UseShellExecute = true lets the shell open the target with its default handler,
            // rather than trying to run a link or text file as an executable.
            Process.Start(new ProcessStartInfo("https://www.evmeto.com") { UseShellExecute = true });
        });
        OpenSupportWebPage.ThrownExceptions.Subscribe(ShowError);

        ThirdPartyNotices = ReactiveCommand.Create(() =>
        {
            string noticesFile = Path.Combine($"{installDir}", "Doc", "OpenSourceLicenses.txt");
            if (fileService.FileExists(noticesFile))
            {
                Process.Start(new ProcessStartInfo(noticesFile) { UseShellExecute = true });
            }
        });
        ThirdPartyNotices.ThrownExceptions.Subscribe(ShowError);
    }

    public RichTextDocument LicenseTerms { get; }

    public ReactiveCommand<Unit, Unit> OpenSupportWebPage { get; }

    public ReactiveCommand<Unit, Unit> ThirdPartyNotices { get; }

    public string FileVersion { get; }
}
