/*
 * Backs the dialog that uploads a certificate to an Automation account. Picking a file sets
 * FilePath, which drives the detected content type and resets the password, while the name is
 * checked for uniqueness as it changes. DoSave loads the file according to its extension, builds a
 * certificate asset from it and the form, and sends it to the certificate service.
 */
using Evmeto.RunbookStudio.Cloud;
using Evmeto.RunbookStudio.Extensions;
using Evmeto.RunbookStudio.Models.Automation;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Extensions;
using Evmeto.RunbookStudio.Validators.Automation;
using EnsureThat;
using FluentValidation.Results;
using ReactiveUI;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Evmeto.RunbookStudio.ViewModels.Automation
{
    public class AddCertificateAssetViewModel : SaveDialogWindowBase
    {
        private readonly IAutomationCertificateService _certificateService;
        private readonly IDialogService _dialogService;
        private static readonly AddOrUpdateCertificateAssetValidator Validator = new AddOrUpdateCertificateAssetValidator();

        public AddCertificateAssetViewModel(AutomationAccount account, IAutomationCertificateService certificateService, IDialogService dialogService, IMessageService messageService)
            : base(messageService)
        {
            _certificateService = Ensure.Any.IsNotNull(certificateService, nameof(certificateService));
            _dialogService = Ensure.Any.IsNotNull(dialogService, nameof(dialogService));
            Account = Ensure.Any.IsNotNull(account, nameof(account));

            // Each non-empty name is checked with the service; StartWith(true) keeps the flag true
            // before any check, and emptying the name leaves the last result.
            this.WhenAnyValue(x => x.CertificateName)
                .Where(x => x.IsNotNullOrEmpty())
                .Select(name => _certificateService.IsCertificateNameUnique(account, name))
                .StartWith(true)
                .BindTo(this, x => x.IsNameUnique);

            // Probes the file on every path change; an empty path, including the initial one,
            // yields Unknown, so the Pfx field default is replaced at construction.
            this.WhenAnyValue(x => x.FilePath)
                .Select(x => x.IsNullOrEmpty() ? X509ContentType.Unknown : GetContentType(x))
                .BindTo(this, x => x.CertificateType);

            // Clear password if path is updated.
            this.WhenAnyValue(x => x.FilePath)
                .Skip(1)
                .Subscribe(_ => Password = new SecureString());

            // The command only updates FilePath, which in turn triggers the type probe and the
            // password reset.
            OpenFile = ReactiveCommand.Create(OnOpenFile);
        }

        /// <summary>
        /// The asset is built from the form on every save, so a retried save sends the current values.
        /// </summary>
        protected override async Task DoSave()
        {
            // The loaded certificate is disposed when DoSave returns, after the service call; load
            // errors are not caught here and propagate out of DoSave.
            using var cert = ImportCertificate();

            CertificateAsset = Account.NewCertificate(CertificateName, (certificate) =>
            {
                certificate.Description = Description;
                certificate.IsExportable = IsExportable;
                certificate.Thumbprint = cert.Thumbprint;
                // The password leaves the SecureString and is stored on the asset as a plain
                // string.
                certificate.Password = Password.ConvertToUnsecureString();
                // NotAfter is in local time, so it is converted to UTC for the asset.
                certificate.ExpiryTime = cert.NotAfter.ToUniversalTime();
                certificate.Path = FilePath;
                // The certificate is re-exported as PKCS#12 and base64-encoded; a .cer file loads
                // without a private key, so its export carries only the certificate.
                certificate.Data = Convert.ToBase64String(cert.Export(X509ContentType.Pfx));
            });

            Result = await _certificateService.CreateOrUpdateAsync(CertificateAsset);
        }

        protected override async Task<ValidationResult> DoValidate()
        {
            // The static validator is shared by all instances and checks this view model's current
            // values.
            return await Validator.ValidateAsync(this);
        }

        public AutomationAccount Account { get; }

        public AutomationCertificate CertificateAsset { get; private set; }

        public string CertificateName
        {
            get => _CertificateName;
            set => this.RaiseAndSetIfChanged(ref _CertificateName, value);
        }
        private string _CertificateName = string.Empty;

        public X509ContentType CertificateType
        {
            get => _CertificateType;
            set => this.RaiseAndSetIfChanged(ref _CertificateType, value);
        }
        private X509ContentType _CertificateType = X509ContentType.Pfx;

        public string Description
        {
            get => _Description;
            set => this.RaiseAndSetIfChanged(ref _Description, value);
        }
        private string _Description = string.Empty;

        public string FilePath
        {
            get => _FilePath;
            set => this.RaiseAndSetIfChanged(ref _FilePath, value);
        }
        private string _FilePath = string.Empty;

        public bool IsExportable
        {
            get => _IsExportable;
            set => this.RaiseAndSetIfChanged(ref _IsExportable, value);
        }
        private bool _IsExportable;

        public bool IsNameUnique
        {
            get => _IsNameUnique;
            // Set only by the uniqueness pipeline in the constructor.
            private set => this.RaiseAndSetIfChanged(ref _IsNameUnique, value);
        }
        private bool _IsNameUnique;

        public ReactiveCommand<Unit, Unit> OpenFile { get; }

        public SecureString Password
        {
            get => _password;
            set => this.RaiseAndSetIfChanged(ref _password, value);
        }
        /// <summary>
        /// Starts empty; a path change assigns a new empty SecureString rather than clearing this
        /// one.
        /// </summary>
        private SecureString _password = new SecureString();

        private X509Certificate2 ImportCertificate()
        {
            var ext = Path.GetExtension(FilePath);

            // A path with no extension cannot be routed to a loader, so the save fails with this
            // exception.
            if (string.IsNullOrEmpty(ext))
            {
                throw new FileFormatException("Unable to determine certificate file type.");
            }

            // Import the certificate file based on the extension.
            if (ext.Equals(".cer", StringComparison.OrdinalIgnoreCase))
            {
                // Only .cer, in any letter case, takes this branch, which loads the certificate
                // without the password.
                return X509CertificateLoader.LoadCertificateFromFile(FilePath);
            }

            // Any other extension is treated as PKCS#12. The key goes in the machine store and is
            // exportable, so the Pfx export in DoSave can include it.
            return X509CertificateLoader.LoadPkcs12FromFile(FilePath, Password.ConvertToUnsecureString(), X509KeyStorageFlags.MachineKeySet | X509KeyStorageFlags.Exportable);
        }

        /// <summary>
        /// Only cryptographic, I/O and access errors map to Unknown; any other exception is
        /// rethrown.
        /// </summary>
        private static X509ContentType GetContentType(string path)
        {
            try
            {
                return X509Certificate2.GetCertContentType(path);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is IOException || ex is UnauthorizedAccessException)
            {
                return X509ContentType.Unknown;
            }
        }

        private void OnOpenFile()
        {
            // Takes the first selected path; an empty selection gives null, which leaves FilePath
            // unchanged.
            var openResult = _dialogService.ShowOpenFileDialog(null, false, Resources.CommonStrings.CertificateFilesFilter).FirstOrDefault();
            if (!string.IsNullOrEmpty(openResult))
            {
                FilePath = openResult;
            }
        }
    }
}
