/*
 * Maps the built-in native properties onto a XamIcon. The collection and icon names are held in
 * this bridge's own fields rather than on the icon. Setting either name re-runs UpdateIcon, which
 * clears every icon source on the target and then fills at most one from SvgIconRegistry, trying a
 * path string, a path list, a data URL and an image source in that order. View box, size, color
 * and stroke values pass straight through to the target. ExportVisualData writes the on-screen
 * bounds onto the icon's exported model.
 */
using System;
using Infragistics.Controls.Inputs.ExportData;

namespace Infragistics.Controls.Inputs
{
    /// <summary>
    /// A native bridge for the XamIcon control.
    /// </summary>
    internal class XamIconBridge : NativeUIElementBridge
    {
        /// <summary>
        /// Starts as "default", so an icon name set without a collection name is looked up under
        /// that collection. Both names belong to the bridge instance, so every target driven
        /// through the same bridge instance sees the same pair.
        /// </summary>
        private String _collectionName = "default";
        /// <summary>
        /// Stays null until IconName is set, so a lookup triggered by setting CollectionName first
        /// runs with a null icon name.
        /// </summary>
        private String _iconName;

        /// <summary>
        /// The two names come back from the bridge fields, not from the target, so they show the
        /// last value set through this bridge. Every other listed property is read from the target
        /// cast to XamIcon, and unlisted ones go to the base bridge.
        /// </summary>
        public override object GetValue(object target, NativeUIBuiltInProperties property)
        {
            switch (property)
            {
                case NativeUIBuiltInProperties.CollectionName:
                {
                    return _collectionName;
                }

                case NativeUIBuiltInProperties.IconName:
                {
                    return _iconName;
                }

                case NativeUIBuiltInProperties.ViewBoxLeft:
                {
                    return ((XamIcon)target).ViewBoxLeft;
                }

                case NativeUIBuiltInProperties.ViewBoxTop:
                {
                    return ((XamIcon)target).ViewBoxTop;
                }

                case NativeUIBuiltInProperties.ViewBoxWidth:
                {
                    return ((XamIcon)target).ViewBoxWidth;
                }

                case NativeUIBuiltInProperties.ViewBoxHeight:
                {
                    return ((XamIcon)target).ViewBoxHeight;
                }

                case NativeUIBuiltInProperties.Width:
                {
                    return ((XamIcon)target).Width;
                }

                case NativeUIBuiltInProperties.Height:
                {
                    return ((XamIcon)target).Height;
                }
                case NativeUIBuiltInProperties.FillColors:
                {
                    return ((XamIcon)target).FillColors;
                }
                case NativeUIBuiltInProperties.StrokeColors:
                {
                    return ((XamIcon)target).StrokeColors;
                }
                case NativeUIBuiltInProperties.StrokeWidth:
                {
                    return ((XamIcon)target).StrokeWidth;
                }

                default:
                {
                    return base.GetValue(target, property);
                }
            }
        }

        /// <summary>
        /// The two name cases return early and never reach base.SetValue. The view box, size, color
        /// and stroke cases break out of the switch and then also pass through base.SetValue, and
        /// so does any unlisted property.
        /// </summary>
        public override void SetValue(object target, NativeUIBuiltInProperties property, object value)
        {
            switch (property)
            {
                case NativeUIBuiltInProperties.CollectionName:
                {
                    _collectionName = (String)value;
                    // Each name change resolves the icon again using both current names. For
                    // example, setting CollectionName and then IconName runs two lookups, and only
                    // the second one has the complete pair.
                    UpdateIcon(target as XamIcon, value);
                    return;
                }

                case NativeUIBuiltInProperties.IconName:
                {
                    _iconName = (String)value;
                    UpdateIcon(target as XamIcon, value);
                    return;
                }

                case NativeUIBuiltInProperties.ViewBoxLeft:
                {
                    ((XamIcon)target).ViewBoxLeft = (double)value;
                    break;
                }

                case NativeUIBuiltInProperties.ViewBoxTop:
                {
                    ((XamIcon)target).ViewBoxTop = (double)value;
                    break;
                }

                case NativeUIBuiltInProperties.ViewBoxWidth:
                {
                    ((XamIcon)target).ViewBoxWidth = (double)value;
                    break;
                }

                case NativeUIBuiltInProperties.ViewBoxHeight:
                {
                    ((XamIcon)target).ViewBoxHeight = (double)value;
                    break;
                }

                case NativeUIBuiltInProperties.Width:
                {
                    ((XamIcon)target).Width = (double)value;
                    break;
                }

                case NativeUIBuiltInProperties.Height:
                {
                    ((XamIcon)target).Height = (double)value;
                    break;
                }
                case NativeUIBuiltInProperties.FillColors:
                {
                    ((XamIcon)target).FillColors = (BrushCollection)value;
                    break;
                }
                case NativeUIBuiltInProperties.StrokeColors:
                {
                    ((XamIcon)target).StrokeColors = (BrushCollection)value;
                    break;
                }
                case NativeUIBuiltInProperties.StrokeWidth:
                {
                    ((XamIcon)target).StrokeWidth = (double)value;
                    break;
                }
            }

            base.SetValue(target, property, value);
        }

        /// <summary>
        /// Resolves the icon's content from the two name fields, so the result depends on both
        /// names together and not only on the one just set.
        /// </summary>
        private void UpdateIcon(XamIcon icon, object value)
        {
            // Clear out the old value first.
            icon.SVG = null;
            icon.SVGPath = null;
            icon.SVGPaths = null;
            icon.DataURL = null;
            icon.Source = null;

            // The first registry lookup that returns non-null sets its property and ends the
            // method. If all four lookups return null, the icon keeps every source cleared and
            // shows nothing from the registry.
            var svgPath = SvgIconRegistry.Instance.GetSvgPathString(_collectionName, _iconName);
            if (svgPath != null)
            {
                // A string that begins with the "<svg" tag is complete SVG markup and goes to SVG.
                // Anything else, such as bare path data, goes to SVGPath.
                if (svgPath.StartsWith("<svg"))
                {
                    icon.SVG = svgPath;
                }
                else
                {
                    icon.SVGPath = svgPath;
                }
                return;
            }

            var svgPaths = SvgIconRegistry.Instance.GetSvgPathsString(_collectionName, _iconName);
            if (svgPaths != null)
            {
                icon.SVGPaths = svgPaths;
                return;
            }

            var dataUrl = SvgIconRegistry.Instance.GetDataURLString(_collectionName, _iconName);
            if ( dataUrl != null)
            {
                icon.DataURL = dataUrl;
                return;
            }
            
            var source = SvgIconRegistry.Instance.GetIconSource(_collectionName, _iconName);
            if (source != null)
            {
                icon.Source = source;
            }
        }

        /// <summary>
        /// Takes the icon's own exported model and replaces its position and size with the bounding
        /// rectangle the base bridge reports for the target, so the export carries the target's
        /// bounds.
        /// </summary>
        public override object ExportVisualData(object target)
        {
            var result = ((XamIcon)target).ExportVisualModel();
            var componentBounds = this.GetBoundingRect(target);

            result.Left = componentBounds.Left;
            result.Top = componentBounds.Top;
            result.Width = componentBounds.Width;
            result.Height = componentBounds.Height;

            return result;
        }
    }
}
