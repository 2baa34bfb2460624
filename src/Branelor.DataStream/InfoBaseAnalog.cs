/*
 * Holds the settings that analog channels and frames share: sample type and byte size, AD zero and
 * bits, physical unit, sampling interval, and the high- and low-pass filter descriptions.
 */
namespace Branelor.DataStream
{
    // what analog channels and frames have in common
    public class InfoBaseAnalog : InfoBase
    {
        #region constructor
        public InfoBaseAnalog()
        {
            // New entities default to INTEGER samples of 4 bytes, in volts with exponent 0.
            this.RawDataType = enRawDataType.INTEGER;
            this.Unit = new Unit(enUnit.VOLT, 0);
            // Filter types start empty rather than null.
            this.HighPassFilterType = "";
            this.LowPassFilterType = "";
        }
        #endregion

        #region public properties
        public enRawDataType RawDataType { get; set; }

        // byte size of one sample
        public int RawDataBytes
        {
            // Worked out on each read from RawDataType, so changing the type changes the size,
            // e.g. DOUBLE gives 8.
            get { return GetRawDataBytes(this.RawDataType); }
        }

        public int ADZero { get; set; }

        public int ADCBits { get; set; }

        public Unit Unit { get; set; }

        // sampling interval in ticks of the file's tick unit
        public long Tick { get; set; }

        public string HighPassFilterType { get; set; }

        public int HighPassFilterOrder { get; set; }

        public decimal HighPassFilterCutOffFrequency { get; set; }

        public string LowPassFilterType { get; set; }

        public int LowPassFilterOrder { get; set; }

        public decimal LowPassFilterCutOffFrequency { get; set; }
        #endregion
    }
}
