/*
 * Enumerates kinds of icon source, three SVG forms, data URL, plain source, plus None.
 */
namespace Infragistics.Controls.Inputs.Implementation
{
    internal enum IconViewType
    {
        SVG,
        SVGPath,
        SVGPaths,
        DataURL,
        Source,
        None
    }
}
