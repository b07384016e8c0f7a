/*
 * Builds a ribbon gallery of color swatches in two groups: a fixed group of ten standard colors
 * and a group that follows App.RecentColors(). The constructor fills the standard group once and
 * subscribes to the recent-colors change stream, turning each add or remove into a swatch item on
 * the UI thread. Every swatch is a 13 by 13 drawn square with a shared grey border. Items are
 * matched by a key made of the group title and the color's text, so the same color can sit in both
 * groups without clashing.
 */
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;
using DynamicData;
using EnsureThat;
using Infragistics.Windows.Ribbon;
using Evmeto.RunbookStudio.Shared.Extensions;
using ReactiveUI;
using Rect = System.Windows.Rect;

namespace Evmeto.RunbookStudio.Controls
{
    public class ColorPickerGalleryTool : GalleryTool
    {
        private const int GalleryColumnItems = 10;
        private static readonly Color[] StandardColors;
        private static readonly Pen BorderPen;
        private static readonly RectangleGeometry ImageRect;

        static ColorPickerGalleryTool()
        {
            StandardColors = new[]
                             {
                                 Color.FromRgb(192, 0, 0),
                                 Color.FromRgb(255, 0, 0),
                                 Color.FromRgb(255, 127, 0),
                                 Color.FromRgb(255, 192, 0),
                                 Color.FromRgb(146, 208, 80),
                                 Color.FromRgb(0, 176, 80),
                                 Color.FromRgb(0, 176, 240),
                                 Color.FromRgb(0, 112, 192),
                                 Color.FromRgb(0, 32, 96),
                                 Color.FromRgb(112, 48, 160)
                             };

            BorderPen = new Pen(new SolidColorBrush(Color.FromRgb(114, 114, 114)), 1);
            ImageRect = new RectangleGeometry(new Rect(0, 0, 13, 13));
            // Min and max drop-down columns both default to 10 for this type, so the drop-down
            // lays out ten swatches per row and the ten standard colors fill exactly one row.
            MinDropDownColumnsProperty.OverrideMetadata(typeof(ColorPickerGalleryTool),
                new FrameworkPropertyMetadata(GalleryColumnItems));
            MaxDropDownColumnsProperty.OverrideMetadata(typeof(ColorPickerGalleryTool),
                new FrameworkPropertyMetadata(GalleryColumnItems));
        }

        public ColorPickerGalleryTool()
        {
            ItemSettings = new GalleryItemSettings { TextDisplayMode = GalleryItemTextDisplayMode.OnlyInDropDown };

            var standardColors = new GalleryItemGroup { Title = "Standard Colors" };
            AddColors(standardColors, StandardColors);
            Groups.Add(standardColors);

            var recentColors = new GalleryItemGroup { Title = "Recent Colors" };
            // The recent group starts empty. DynamicData's Connect emits the list's current
            // contents as an initial change set, which the AddRange branch below turns into
            // swatches. ObserveOn moves all item changes onto the main thread because gallery
            // items are UI objects.
            Groups.Add(recentColors);

            // Watch recent colors and whenever the color list changes,
            // update the pick list
            App.RecentColors().Connect()
                .WhereReasonsAre(ListChangeReason.Remove, ListChangeReason.Add, ListChangeReason.AddRange,
                    ListChangeReason.RemoveRange, ListChangeReason.Clear)
                .Distinct()
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .ForEachChange(x =>
                {
                    // Only Add, Remove, their range forms and Clear reach this point; other change reasons are filtered out
                    // above, so moves or replacements in the recent list are not reflected here.
                    switch (x.Reason)
                    {
                        case ListChangeReason.Add:
                            AddColorItem(recentColors, x.Item.Current);
                            break;
                        case ListChangeReason.Remove:
                            RemoveColorItem(recentColors, x.Item.Current);
                            break;
                        case ListChangeReason.AddRange:
                            foreach (var color in x.Range)
                            {
                                AddColorItem(recentColors, color);
                            }
                            break;
                        case ListChangeReason.RemoveRange:
                        // Clear is handled like RemoveRange by walking its Range of removed
                        // colors. Each color is removed by key, so a color with no swatch is
                        // simply not found.
                        case ListChangeReason.Clear:
                            foreach (var color in x.Range)
                            {
                                RemoveColorItem(recentColors, color);
                            }
                            break;
                    }
                })
                .Subscribe();
        }

        public void RemoveColorItem(GalleryItemGroup galleryItemGroup, Color color)
        {
            Ensure.Any.IsNotNull(galleryItemGroup, nameof(galleryItemGroup));

            // The key must match the format built in AddColorItem, e.g. opaque red in this group
            // gives "Recent Colors #FFFF0000". The title prefix keeps removing a recent red from
            // also removing the standard red swatch.
            var key = $"{galleryItemGroup.Title} {color}";
            galleryItemGroup.ItemKeys.Remove(key);
            // RemoveAll drops every item with that key, ignoring case, so duplicate swatches added
            // for the same color in one group are all removed at once.
            Items.RemoveAll(x => x.Key.Equals(key, StringComparison.OrdinalIgnoreCase));
        }

        private void AddColorItem(GalleryItemGroup galleryItemGroup, Color color)
        {
            var galleryItem = new GalleryItem
                              {
                                  Key = $"{galleryItemGroup.Title} {color}",
                                  Tag = color
                              };

            // Each swatch gets its own brush filled with its color, while the border pen and the
            // 13 by 13 rectangle are static and shared by all items.
            var groupDrawingBase = new GeometryDrawing(new SolidColorBrush(color), BorderPen, ImageRect);
            galleryItem.Image = new DrawingImage(groupDrawingBase);
            // The key is registered with the group and the item with the tool. No duplicate check
            // is made here, so adding a color already present creates a second item with the same
            // key.
            galleryItemGroup.ItemKeys.Add(galleryItem.Key);
            Items.Add(galleryItem);
        }

        private void AddColors(GalleryItemGroup galleryItemGroup, IEnumerable<Color> colors)
        {
            // Distinct keeps the group free of duplicate keys even if the input repeats a color.
            foreach (var color in colors.Distinct())
            {
                AddColorItem(galleryItemGroup, color);
            }
        }
    }
}
