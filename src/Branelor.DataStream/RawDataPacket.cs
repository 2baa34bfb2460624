/*
 * Bundles the chunks read for the span From to To, keyed by an int. Each chunk carries its own ID,
 * timestamp and samples of type T.
 */
using System.Collections.Generic;

namespace Branelor.DataStream
{
    // the chunks read between from and to, keyed by their order
    public class RawDataPacket<T>
    {
        #region constructor
        public RawDataPacket(long from, long to, Dictionary<int, DataChunk<T>> data)
        {
            this.From = from;
            this.To = to;
            this.Data = data;
        }
        #endregion

        #region public properties
        public long From { get; set; }

        public long To { get; set; }

        public Dictionary<int, DataChunk<T>> Data { get; set; }
        #endregion
    }
}
