/*
 * Error marking a cancelled save; a save dialog then leaves DialogResult null.
 */
using Evmeto.RunbookStudio.Services;
using FluentResults;

namespace Evmeto.RunbookStudio.ViewModels
{
    public class SaveCancelled : Error
    {
        public static readonly SaveCancelled Instance = new();

        public SaveCancelled()
        {
        }
    }
}
