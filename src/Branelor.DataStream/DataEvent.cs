/*
 * Holds one event: its entity ID, start timestamp, duration and samples of type T. The Last flag
 * is passed on to DataBase.
 */
namespace Branelor.DataStream
{
    // an event with its duration and data
    public class DataEvent<T> : DataBase
    {
        #region constructor
        public DataEvent(int id, long timeStamp, long duration, bool last, T[] data) : base(last)
        {
            this.ID = id;
            this.TimeStamp = timeStamp;
            this.Duration = duration;
            this.Data = data;
        }
        #endregion

        #region public properties
        public int ID { get; set; }

        public long TimeStamp { get; set; }

        public long Duration { get; set; }

        public T[] Data { get; set; }
        #endregion
    }
}
