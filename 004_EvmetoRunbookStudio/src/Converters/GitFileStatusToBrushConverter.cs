/*
 * ReactiveUI-only converter that colours a Git file status. The index and working-directory forms
 * of the same change share one colour, so staged and unstaged edits look alike.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using Evmeto.RunbookStudio.Models.Team;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public class GitFileStatusToBrushConverter : BindingTypeConverter<GitFileStatus, Brush>
    {
        public override int GetAffinityForObjects()
        {
            // Preferred makes ReactiveUI choose this converter for GitFileStatus-to-Brush
            // bindings.
            return Preferred;
        }

        public override bool TryConvert(GitFileStatus from, object conversionHint, [NotNullWhen(true)] out Brush result)
        {
            // A case-by-case switch, not a flags test. A status value that combines several flags
            // matches no case and falls to the default.
            switch (from)
            {
                case GitFileStatus.NewInIndex:
                case GitFileStatus.NewInWorkdir:
                    result = Brushes.Green;
                    return true;

                case GitFileStatus.DeletedFromIndex:
                case GitFileStatus.DeletedFromWorkdir:
                    result = Brushes.Red;
                    return true;

                case GitFileStatus.ModifiedInIndex:
                case GitFileStatus.ModifiedInWorkdir:
                    result = Brushes.Orange;
                    return true;

                case GitFileStatus.RenamedInIndex:
                case GitFileStatus.RenamedInWorkdir:
                    result = Brushes.DodgerBlue;
                    return true;

                // Only the working-directory form of a type change is handled. It gets its own
                // OrangeRed colour.
                case GitFileStatus.TypeChangeInWorkdir:
                    result = Brushes.OrangeRed;
                    return true;

                default:
                    // Any other status gives White with false, which marks the conversion as
                    // failed.
                    result = Brushes.White;
                    return false;
            }
        }
    }
}
