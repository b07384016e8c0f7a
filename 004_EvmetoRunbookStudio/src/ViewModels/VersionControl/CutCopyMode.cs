/*
 * Names a clipboard mode: none, cut or copy; None is zero, which is the default.
 */
namespace Evmeto.RunbookStudio.ViewModels.VersionControl;

public enum CutCopyMode
{
    None = 0,
    Cut = 1,
    Copy = 2
}
