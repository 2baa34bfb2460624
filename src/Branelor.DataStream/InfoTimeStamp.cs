/*
 * Describes a timestamp entity: the unit of its values and the analog channels, keyed by ID, that
 * its timestamps come from.
 */
using System.Collections.Generic;

namespace Branelor.DataStream
{
    // a timestamp entity and the channels its timestamps come from
    public class InfoTimeStamp : InfoBase
    {
        #region constructor
        public InfoTimeStamp()
        {
            // The unit defaults to microseconds, SECOND with exponent -6.
            this.Unit = new Unit(enUnit.SECOND, -6);
            this.SourceChannels = new Dictionary<int, InfoChannel>();
        }
        #endregion

        #region public properties
        public Unit Unit { get; set; }

        public Dictionary<int, InfoChannel> SourceChannels { get; set; }
        #endregion
    }
}
