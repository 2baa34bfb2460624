/*
 * Adds a conversion factor, an offset and an electrode group to the shared analog settings.
 */
namespace Branelor.DataStream
{
    // a single analog channel
    public class InfoChannel : InfoBaseAnalog
    {
        #region public properties
        public long ConversionFactor { get; set; }

        public int Offset { get; set; }

        public int ElectrodeGroup { get; set; }
        #endregion
    }
}
