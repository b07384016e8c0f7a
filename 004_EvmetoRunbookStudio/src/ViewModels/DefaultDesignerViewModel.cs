/*
 * A screen with no behaviour beyond its base, built with the fixed display name "Hint" and the
 * given message service.
 */
using Evmeto.RunbookStudio.Services;

namespace Evmeto.RunbookStudio.ViewModels;

public class DefaultDesignerViewModel : RunbookStudioScreen
{
    public DefaultDesignerViewModel(IMessageService messageService)
        : base(messageService, "Hint")
    {
    }
}
