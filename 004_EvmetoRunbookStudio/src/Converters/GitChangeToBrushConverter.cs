/*
 * ReactiveUI-only converter that colours a Git change kind. Each known kind maps to a fixed brush
 * from System.Windows.Media.Brushes, which are shared instances, so nothing is allocated per call.
 */
using System.Diagnostics.CodeAnalysis;
using ReactiveUI;

namespace Evmeto.RunbookStudio.Converters
{
    public class GitChangeToBrushConverter : BindingTypeConverter<VersionControl.GitChangeKind, System.Windows.Media.Brush>
    {
        public override int GetAffinityForObjects()
        {
            // Preferred makes ReactiveUI choose this converter for GitChangeKind-to-Brush
            // bindings.
            return Preferred;
        }

        public override bool TryConvert(VersionControl.GitChangeKind from, object conversionHint, [NotNullWhen(true)] out System.Windows.Media.Brush result)
        {
            // Added is green, Conflicted red, Deleted dark red, Modified orange and Renamed blue.
            switch(from)
            {
                case VersionControl.GitChangeKind.Added:
                    result = System.Windows.Media.Brushes.Green;
                    return true;
                case VersionControl.GitChangeKind.Conflicted:
                    result = System.Windows.Media.Brushes.Red;
                    return true;
                case VersionControl.GitChangeKind.Deleted:
                    result = System.Windows.Media.Brushes.DarkRed;
                    return true;
                case VersionControl.GitChangeKind.Modified:
                    result = System.Windows.Media.Brushes.Orange;
                    return true;
                case VersionControl.GitChangeKind.Renamed:
                    result = System.Windows.Media.Brushes.DodgerBlue;
                    return true;
                default:
                    // An unknown kind still sets White, but returning false tells ReactiveUI that
                    // the conversion failed, so the caller should not rely on the brush.
                    result = System.Windows.Media.Brushes.White;
                    return false;
            }
        }
    }
}
