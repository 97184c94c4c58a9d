using System;
using VisionCommon;

namespace VisionUI.Pattern
{
    public class ForceOkResult : ICloneable
    {
        public eFoundStatus FoundStatus { get; set; } = eFoundStatus.NOT_FOUND;
        public ImagePoint ForceOkPoint { get; set; } = new ImagePoint();
        public PatternResult NewFindResult { get; set; } = null;

        /// <summary>
        /// The point and the find result are cloned, so the copy does not change when the originals
        /// change. ForceOkPoint's Clone gives a DoublePoint, which is cast back to
        /// ImagePoint.
        /// </summary>
        public object Clone()
        {
            var clone = new ForceOkResult();
            clone.FoundStatus = this.FoundStatus;
            clone.ForceOkPoint = this.ForceOkPoint.Clone() as ImagePoint;
            clone.NewFindResult = NewFindResult?.Clone() as PatternResult;
            return clone;
        }
    }
}
