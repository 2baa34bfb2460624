/*
 * Generic base for stream descriptions: the stream's GUID, kind, data sub type, source stream and
 * label. It also holds the stream's entities of type T, keyed by ID.
 */
using System;

namespace Branelor.DataStream
{
    // what every stream has: its identity, kind and entities
    public class InfoStream<T, TSubType> where T : InfoBase where TSubType : struct
    {
        #region constructor
        public InfoStream()
        {
            this.Label = "";
            this.Entities = new InfoEntities<T>();
        }
        #endregion

        #region public properties
        public Guid Stream { get; set; }

        public enStreamType StreamType { get; set; }

        public TSubType DataSubType { get; set; }

        public Guid SourceStream { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Created in the constructor and settable only inside this class, so callers add entities
        /// to this collection.
        /// </summary>
        public InfoEntities<T> Entities { get; private set; }
        #endregion
    }
}
