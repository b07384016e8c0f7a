/*
 * Keeps an attached ScrollViewer pinned to the bottom. After each layout pass it compares the
 * content's extent height with the last one seen, and scrolls to the end only when that height has
 * changed.
 */
using System.Windows.Controls;
using Microsoft.Xaml.Behaviors;

namespace Evmeto.RunbookStudio.Behaviors;

        /// <summary>
        ///     Represents a behavior that automatically scrolls a ScrollViewer to the bottom when the content is updated.
        /// </summary>
        public sealed class AutoScrollBehavior : Behavior<ScrollViewer>
        {
            /// <summary>
            /// Extent height recorded at the last scroll. It starts at 0, so the first layout pass
            /// with any content scrolls to the bottom.
            /// </summary>
            private double _height;

            protected override void OnAttached()
            {
                base.OnAttached();

                AssociatedObject.LayoutUpdated += LayoutUpdated;
            }

            protected override void OnDetaching()
            {
                AssociatedObject.LayoutUpdated -= LayoutUpdated;

                base.OnDetaching();
            }

            private void LayoutUpdated(object? sender, EventArgs e)
            {
                if (AssociatedObject == null)
                {
                    return;
                }

                if (AssociatedObject.ExtentHeight != _height)
                {
                    AssociatedObject.ScrollToVerticalOffset(AssociatedObject.ExtentHeight);

                    _height = AssociatedObject.ExtentHeight;
                }
            }
        }
