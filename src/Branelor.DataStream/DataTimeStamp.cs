/*
 * Groups the timestamps of one entity that fell in the span From to To, each with its tag. The
 * Last flag is kept by DataBase.
 */
namespace Branelor.DataStream
{
    // the timestamps that came up between from and to
    public class DataTimeStamp : DataBase
    {
        #region constructor
        public DataTimeStamp(int id, long from, long to, bool last, TimeStamp[] timeStamps) : base(last)
        {
            this.ID = id;
            this.From = from;
            this.To = to;
            this.TimeStamps = timeStamps;
        }
        #endregion

        #region public properties
        public int ID { get; set; }

        public long From { get; set; }

        public long To { get; set; }

        public TimeStamp[] TimeStamps { get; set; }
        #endregion
    }
}
