/*
 * Extends the button bridge so that a button whose Content is a XamIcon can take the icon's
 * collection name, icon name, view box and size properties. Lookups for these properties are
 * redirected to the button's Content. Reads and writes for them are delegated to a private
 * XamIconBridge, and every write also passes to the button bridge's SetValue.
 */
namespace Infragistics.Controls.Inputs
{
    /// <summary>
    /// A native bridge for the XamIconButton control.
    /// </summary>
    internal class XamIconButtonBridge : XamButtonBridge
    {
        /// <summary>
        /// There is one icon bridge per button bridge, so the collection and icon names it keeps
        /// are held here and not on the icon.
        /// </summary>
        private XamIconBridge _iconBridge = new XamIconBridge();
        
        /// <summary>
        /// Only these eight icon properties resolve to the button's Content. Fill colors, stroke
        /// colors and stroke width are not listed, so they resolve through the button bridge.
        /// </summary>
        public override object GetTargetForBuildInProperty(object ele, NativeUIBuiltInProperties property)
        {
            switch (property)
            {
                case NativeUIBuiltInProperties.CollectionName:
                case NativeUIBuiltInProperties.IconName:
                case NativeUIBuiltInProperties.ViewBoxLeft:
                case NativeUIBuiltInProperties.ViewBoxTop:
                case NativeUIBuiltInProperties.ViewBoxWidth:
                case NativeUIBuiltInProperties.ViewBoxHeight:
                case NativeUIBuiltInProperties.Width:
                case NativeUIBuiltInProperties.Height:
                    return ((XamIconButton)ele).Content;
                default:
                    return base.GetTargetForBuildInProperty(ele, property);
            }
        }
        public override object GetTargetForProperty(UIElementPropertyId property, object target)
        {
            // Set when a case redirects the target to Content, so the base lookup below does not
            // run and replace that choice.
            bool handled = false;
            switch (property)
                {
                    case UIElementPropertyId.XamIconCollectionName:
                    case UIElementPropertyId.XamIconIconName:
                    case UIElementPropertyId.XamIconCornerSourceRegion:
                        target = ((XamIconButton)target).Content;
                        handled = true;
                    {
                        break;
                    }
                }
            if(!handled){
                target = base.GetTargetForProperty(property, target);
            }
            return target;
        }
        
        public override object GetValue(object target, NativeUIBuiltInProperties property)
        {
            switch (property)
            {
                case NativeUIBuiltInProperties.CollectionName:
                case NativeUIBuiltInProperties.IconName:
                case NativeUIBuiltInProperties.ViewBoxLeft:
                case NativeUIBuiltInProperties.ViewBoxTop:
                case NativeUIBuiltInProperties.ViewBoxWidth:
                case NativeUIBuiltInProperties.ViewBoxHeight:
                case NativeUIBuiltInProperties.Width:
                case NativeUIBuiltInProperties.Height:
                    // The icon bridge answers the two names from its own fields. For the view box
                    // and size it casts the target to XamIcon.
                    return _iconBridge.GetValue(target, property);
                default:
                    return base.GetValue(target, property);
            }
        }
        
        public override void SetValue(object target, NativeUIBuiltInProperties property, object value)
        {
            switch (property)
            {
                case NativeUIBuiltInProperties.CollectionName:
                case NativeUIBuiltInProperties.IconName:
                case NativeUIBuiltInProperties.ViewBoxLeft:
                case NativeUIBuiltInProperties.ViewBoxTop:
                case NativeUIBuiltInProperties.ViewBoxWidth:
                case NativeUIBuiltInProperties.ViewBoxHeight:
                case NativeUIBuiltInProperties.Width:
                case NativeUIBuiltInProperties.Height:
                {
                    // There is no early return here. After the icon bridge handles the value,
                    // base.SetValue below still runs for the same property, so each icon property
                    // reaches both the icon bridge and the button bridge.
                    _iconBridge.SetValue(target, property, value);
                    break;
                }
            }
            
            base.SetValue(target, property, value);
        }
    }
}
