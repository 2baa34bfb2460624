using System.Collections.Generic;

namespace Branelor.DataStream
{
    // a frame: the sensors of a rectangle of the array, read out together
    public class InfoFrame : InfoBaseAnalog
    {
        #region private fields
        private readonly Dictionary<(int, int), long> conversionFactors = new Dictionary<(int, int), long>();
        #endregion

        #region public methods
        public void SetSensorConversionFactor(int x, int y, long conversionFactor)
        {
            this.conversionFactors[(x, y)] = conversionFactor;
        }

        // 0 for a sensor whose factor was never set
        public long GetSensorConversionFactor(int x, int y)
        {
            long conversionFactor;
            this.conversionFactors.TryGetValue((x, y), out conversionFactor);
            return conversionFactor;
        }

        // the sensors of the read out frame, column by column
        public List<Location> GetSelectedSensors()
        {
            List<Location> sensors = new List<Location>();
            for (int x = this.Frame.Left; x <= this.Frame.Right; x++)
            {
                for (int y = this.Frame.Top; y <= this.Frame.Bottom; y++)
                {
                    sensors.Add(new Location(x, y));
                }
            }
            return sensors;
        }
        #endregion

        #region public properties
        // the whole sensor array
        public Frame ReferenceFrame { get; set; }

        // the part of the array that is read out
        public Frame Frame { get; set; }
        #endregion
    }
}
