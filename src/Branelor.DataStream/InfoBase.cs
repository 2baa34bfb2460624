/*
 * Base for all stream entities, giving each an ID, group ID and label. Its helper maps a raw data
 * type to its sample size and is used by InfoBaseAnalog and InfoEvent.
 */
namespace Branelor.DataStream
{
    // what every entity of a stream has
    public class InfoBase
    {
        #region constructor
        public InfoBase()
        {
            // Label starts empty rather than null.
            this.Label = "";
        }
        #endregion

        #region public properties
        public int ID { get; set; }

        public int GroupID { get; set; }

        public string Label { get; set; }
        #endregion

        #region protected methods
        // byte size of one sample of the given type
        protected static int GetRawDataBytes(enRawDataType type)
        {
            switch (type)
            {
                case enRawDataType.SHORT: return sizeof(short);
                case enRawDataType.LONG: return sizeof(long);
                case enRawDataType.FLOAT: return sizeof(float);
                case enRawDataType.DOUBLE: return sizeof(double);
                // INTEGER and any value not listed above both give 4 bytes.
                default: return sizeof(int);
            }
        }
        #endregion
    }
}
