namespace Evmeto.RunbookStudio.Models.Automation
{
    /// <summary>
    /// Edit counts both as having a draft and as having a published version.
    /// </summary>
    public static class AutomationRunbookStateExtensions
    {
        public static bool IsDraftVersionAvailable(this AutomationRunbookState value) =>
            value is AutomationRunbookState.New or AutomationRunbookState.Edit;

        public static bool IsPublishedVersionAvailable(this AutomationRunbookState value) =>
            value is AutomationRunbookState.Published or AutomationRunbookState.Edit;
    }
}
