/*
 * Pairs one timestamp value with an int tag. DataTimeStamp carries arrays of these for a span.
 */
namespace Branelor.DataStream
{
    // a single timestamp with its tag
    public class TimeStamp
    {
        #region constructor
        public TimeStamp(long timestamp, int tag)
        {
            this.Timestamp = timestamp;
            this.Tag = tag;
        }
        #endregion

        #region public properties
        public long Timestamp { get; set; }

        public int Tag { get; set; }
        #endregion
    }
}
