/*
 * Describes a rectangle of sensors by its four edges, all included.
 */
namespace Branelor.DataStream
{
    // rectangle of sensors on the array, bounds included
    public class Frame
    {
        #region constructor
        public Frame(int left, int top, int right, int bottom)
        {
            this.Left = left;
            this.Top = top;
            this.Right = right;
            this.Bottom = bottom;
        }
        #endregion

        #region public properties
        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        // number of sensor rows
        public int Height
        {
            // The +1 counts both edges, e.g. Top 2 and Bottom 5 give 4 rows.
            get { return this.Bottom - this.Top + 1; }
        }
        #endregion
    }
}
