/*
 * Exposes the parent activity's additional-parameters text as an editable group. It copies the
 * current value in, then pushes later changes back to the parent.
 */
using EnsureThat;
using Evmeto.RunbookStudio.Images;
using Evmeto.RunbookStudio.Services;
using Evmeto.RunbookStudio.Shared.Models;
using ReactiveUI;

namespace Evmeto.RunbookStudio.ViewModels.Runbook
{
    public class CustomParametersViewModel : GroupViewModel
    {
        private string _additionalParameters;

        public CustomParametersViewModel(IParameterizedActivityViewModel parent, IMessageService messageService)
            : base(messageService, "Additional Parameters")
        {
            Ensure.Any.IsNotNull(parent, nameof(parent));

            Icon = Glyphs.CodeLarge;
            AdditionalParameters = parent.AdditionalParameters;

            // WhenAnyValue emits the current value immediately, so the parent first receives its
            // own value back.
            this.WhenAnyValue(x => x.AdditionalParameters)
                .BindTo(parent, x => x.AdditionalParameters);
        }

        public string AdditionalParameters
        {
            get => _additionalParameters;
            set => this.RaiseAndSetIfChanged(ref _additionalParameters, value);
        }
    }
}
