using System.Collections.Generic;

namespace Branelor.DataStream
{
    // a cutout: samples of each source channel around the given timestamp
    public class DataSegment<T> : DataBase
    {
        #region constructor
        public DataSegment(int segmentID, long timeStamp, bool last, Dictionary<int, T[]> segments, int tag) : base(last)
        {
            this.SegmentID = segmentID;
            this.TimeStamp = timeStamp;
            this.Segments = segments;
            this.Tag = tag;
        }
        #endregion

        #region public properties
        public int SegmentID { get; set; }

        public long TimeStamp { get; set; }

        // samples keyed by source channel
        public Dictionary<int, T[]> Segments { get; set; }

        public int Tag { get; set; }
        #endregion
    }
}
