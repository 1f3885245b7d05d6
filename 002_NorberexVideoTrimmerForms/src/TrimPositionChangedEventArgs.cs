/*
 * Carries a start and an end time span as event data.
 */
using System;

namespace Norberex.VideoTrimmer.Forms
{
    public class TrimPositionChangedEventArgs : EventArgs
    {
        public TimeSpan Start { get; set; }
        public TimeSpan End { get; set; }
    }
}
