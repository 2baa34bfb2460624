using System.Collections.Generic;

namespace Branelor.DataStream
{
    // a segment entity: cutouts or averages of its source channels
    public class InfoSegment : InfoBase
    {
        #region constructor
        public InfoSegment()
        {
            this.SourceChannels = new Dictionary<int, InfoChannel>();
        }
        #endregion

        #region public properties
        public enSegmentType SegmentType { get; set; }

        // time before the segment's timestamp in ms
        public int PreInterval { get; set; }

        // time after the segment's timestamp in ms
        public int PostInterval { get; set; }

        public Dictionary<int, InfoChannel> SourceChannels { get; set; }
        #endregion
    }
}
