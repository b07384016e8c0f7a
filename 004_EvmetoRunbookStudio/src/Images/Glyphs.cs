/*
 * Supplies static image sources, each its own instance, built by Blank when the class is first
 * used. None of them draws anything visible; they only take up space.
 */
using System.Windows;
using System.Windows.Media;

namespace Evmeto.RunbookStudio.Images;

/// <summary>
/// The large glyphs shown beside the captions of the design-surface groups. Each is a blank,
/// frozen 32x32 drawing, so it can be shared across threads and views.
/// </summary>
public static class Glyphs
{
    public static ImageSource CloudLarge { get; } = Blank();

    public static ImageSource CodeLarge { get; } = Blank();

    public static ImageSource CommitLarge { get; } = Blank();

    public static ImageSource DiscoveryLarge { get; } = Blank();

    public static ImageSource FilterLarge { get; } = Blank();

    public static ImageSource GearLarge { get; } = Blank();

    public static ImageSource InputOutputImage { get; } = Blank();

    public static ImageSource LinkLarge { get; } = Blank();

    public static ImageSource LogLarge { get; } = Blank();

    public static ImageSource ParametersLarge { get; } = Blank();

    public static ImageSource PropertiesLarge { get; } = Blank();

    public static ImageSource RetryLarge { get; } = Blank();

    public static ImageSource RunbookLarge { get; } = Blank();

    public static ImageSource ScheduleLarge { get; } = Blank();

    public static ImageSource TeamLarge { get; } = Blank();

    public static ImageSource ToolboxLarge { get; } = Blank();

    public static ImageSource WarningLarge { get; } = Blank();

    public static ImageSource WebhookLarge { get; } = Blank();

    private static ImageSource Blank()
    {
        // With neither brush nor pen the rectangle paints nothing, but the image still takes its
        // size from the rectangle's bounds, 32 by 32.
        var image = new DrawingImage(new GeometryDrawing(null, null, new RectangleGeometry(new Rect(0, 0, 32, 32))));
        // Freezing makes the image read-only, so it can be used on threads other than the one that
        // built it.
        image.Freeze();
        return image;
    }
}
