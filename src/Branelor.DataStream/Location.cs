/*
 * Gives a sensor's column X and row Y on the array. InfoFrame lists these for the part of the
 * array that is read out.
 */
namespace Branelor.DataStream
{
    // position of a sensor on the array
    public class Location
    {
        #region constructor
        public Location(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }
        #endregion

        #region public properties
        public int X { get; set; }

        public int Y { get; set; }
        #endregion
    }
}
