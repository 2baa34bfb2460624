namespace Branelor.DataStream
{
    // samples of an analog channel or a frame from the given timestamp on
    public class DataChunk<T> : DataBase
    {
        #region constructor
        public DataChunk() : this(-1, 0, false, new T[0])
        {
        }

        public DataChunk(int id, long timeStamp, bool last, T[] data) : base(last)
        {
            this.ID = id;
            this.TimeStamp = timeStamp;
            this.Data = data;
        }
        #endregion

        #region public properties
        public int ID { get; set; }

        public long TimeStamp { get; set; }

        public T[] Data { get; set; }
        #endregion
    }
}
