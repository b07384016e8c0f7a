using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Evmeto.RunbookStudio.Extensions
{
    internal static class FrameworkElementEx
    {
        /// <summary>
        /// Renders at three times 96 DPI. The bitmap covers the area from the origin to the bounds'
        /// offset plus the render size, so any offset is left as empty space. Example: an offset of
        /// 2 and a width of 100 give 102 × 3 = 306 pixels. A zero size makes the RenderTargetBitmap
        /// constructor throw.
        /// </summary>
        public static BitmapSource? ConvertToBitmap(this FrameworkElement frameworkElement)
        {
            // This side effect on the element persists after the call; it keeps the render inside
            // the element's bounds.
            frameworkElement.ClipToBounds = true;
            Rect bounds = VisualTreeHelper.GetDescendantBounds(frameworkElement);
            var DPISCALE = 3;

            double actualWidth = frameworkElement.RenderSize.Width;
            double actualHeight = frameworkElement.RenderSize.Height;

            double xLoc = bounds.X;
            double x = xLoc + actualWidth;
            double yLoc = bounds.Y;
            double y = yLoc + actualHeight;

            int pixelWidth = (int)(Math.Round(x, MidpointRounding.AwayFromZero) * DPISCALE);
            int pixelHeight = (int)(Math.Round(y, MidpointRounding.AwayFromZero) * DPISCALE);

            var rtb = new RenderTargetBitmap(pixelWidth, pixelHeight, 96 * DPISCALE, 96 * DPISCALE, PixelFormats.Pbgra32);

            var dv = new DrawingVisual();
            using (var ctx = dv.RenderOpen())
            {
                var vb = new VisualBrush(frameworkElement);
                ctx.DrawRectangle(vb, null, new Rect(new Point(xLoc, yLoc), new Point(x, y)));
            }
            rtb.Render(dv);
            return rtb;
        }
    }
}
