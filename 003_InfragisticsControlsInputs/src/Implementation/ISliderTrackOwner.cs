/*
 * Declares owner callbacks for converting between thumb values and positions, reporting value
 * changes and flagging the track dirty.
 */
using System;


namespace Infragistics.Controls.Inputs.Implementation
{
    internal interface ISliderTrackOwner
    {
        double UpdateActualPosition(double oldValue, double newValue);
        double UpdateThumbValue(double actualPosition);

        double UpdateThumbPosition(double value);

        void OnThumbValueUpdated(Object originator, double oldValue, double newValue);

        void TrackDirty();
    }
}
