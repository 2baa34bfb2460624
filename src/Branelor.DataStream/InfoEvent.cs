using System.Collections.Generic;

namespace Branelor.DataStream
{
    // an event entity and the channels it was detected on
    public class InfoEvent : InfoBase
    {
        #region constructor
        public InfoEvent()
        {
            this.RawDataType = enRawDataType.INTEGER;
            this.SourceChannels = new Dictionary<int, InfoChannel>();
        }
        #endregion

        #region public properties
        public enRawDataType RawDataType { get; set; }

        // byte size of one sample
        public int RawDataBytes
        {
            get { return GetRawDataBytes(this.RawDataType); }
        }

        public Dictionary<int, InfoChannel> SourceChannels { get; set; }
        #endregion
    }
}
