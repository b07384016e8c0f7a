// Stand-in for the control library types that 003's delegates and view interfaces name in their
// signatures only (event argument types, the prefix/suffix/ripple models, slider thumbs, ranges and
// visuals, animation effects, font info). 003 calls no member of them, so they have none.
using System;

namespace Infragistics
{
    internal sealed class FontInfo
    {
    }
}

namespace Infragistics.Controls
{
    internal sealed class AnimationKeyFrameEffect
    {
    }

    internal sealed class AnimationKeyFrameEffectTiming
    {
    }
}

namespace Infragistics.Controls.Core
{
    internal class InputChangeEventArgs : EventArgs
    {
    }

    internal class IconClickedEventArgs : EventArgs
    {
    }

    internal class MultiSliderResolvingToolTipValueEventArgs : EventArgs
    {
    }

    internal class MultiSliderThumbValueChangingEventArgs : EventArgs
    {
    }

    internal class MultiSliderYValueChangingEventArgs : EventArgs
    {
    }

    internal sealed class Prefix
    {
    }

    internal sealed class Suffix
    {
    }
}

namespace Infragistics.Controls.Inputs
{
    internal sealed class Ripple
    {
    }

    internal sealed class MultiSliderThumb
    {
    }

    internal sealed class MultiSliderTrackThumbRange
    {
    }
}

namespace Infragistics.Controls.Primitives
{
    internal interface IMultiSliderTrackThumbVisual
    {
    }

    internal interface IMultiSliderTrackRangeVisual
    {
    }

    internal interface IMultiSliderTrackThumbCalloutVisual
    {
    }

    internal interface IMultiSliderTrackBarVisual
    {
    }
}
