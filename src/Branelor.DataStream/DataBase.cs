namespace Branelor.DataStream
{
    // what every piece of data read from a stream has: whether it is the last one
    public class DataBase
    {
        #region constructor
        protected DataBase(bool last)
        {
            this.Last = last;
        }
        #endregion

        #region public methods
        public void SetLast()
        {
            this.Last = true;
        }
        #endregion

        #region public properties
        public bool Last { get; private set; }
        #endregion
    }
}
