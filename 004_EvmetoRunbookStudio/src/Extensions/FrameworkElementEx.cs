/*
 * Renders a FrameworkElement into a bitmap at three times the standard 96 DPI, painting it through
 * a VisualBrush. It also sets ClipToBounds on the element, and that setting stays after the call
 * returns.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Evmeto.RunbookStudio.Extensions
{
    internal static class FrameworkElementEx
    {
        public static BitmapSource? ConvertToBitmap(this FrameworkElement frameworkElement)
        {
            frameworkElement.ClipToBounds = true;
            Rect bounds = VisualTreeHelper.GetDescendantBounds(frameworkElement);
            var dpiScale = 3;

            double actualWidth = frameworkElement.RenderSize.Width;
            double actualHeight = frameworkElement.RenderSize.Height;

            double left = bounds.X;
            double right = left + actualWidth;
            double top = bounds.Y;
            double bottom = top + actualHeight;

            // Pixel size covers the area from the origin to the element's far edge. For example,
            // bounds.X 0 and width 100.4 give right 100.4, which rounds to 100 and becomes 300
            // pixels at 288 DPI.
            int pixelWidth = (int)(Math.Round(right, MidpointRounding.AwayFromZero) * dpiScale);
            int pixelHeight = (int)(Math.Round(bottom, MidpointRounding.AwayFromZero) * dpiScale);

            var bitmap = new RenderTargetBitmap(pixelWidth, pixelHeight, 96 * dpiScale, 96 * dpiScale, PixelFormats.Pbgra32);

            var drawingVisual = new DrawingVisual();
            using (var drawingContext = drawingVisual.RenderOpen())
            {
                var brush = new VisualBrush(frameworkElement);
                drawingContext.DrawRectangle(brush, null, new Rect(new Point(left, top), new Point(right, bottom)));
            }
            bitmap.Render(drawingVisual);
            return bitmap;
        }
    }
}
