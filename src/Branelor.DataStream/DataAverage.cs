/*
 * Carries one averaged result: the mean and variance arrays over the span From to To, the entity
 * ID, and the number of cutouts that went into them. The Last flag is kept by DataBase.
 */
namespace Branelor.DataStream
{
    // the mean and variance of the cutouts between from and to
    public class DataAverage<T> : DataBase
    {
        #region constructor
        public DataAverage(int id, long from, long to, bool last, T[] mean, T[] variance, int samples) : base(last)
        {
            this.ID = id;
            this.From = from;
            this.To = to;
            this.Mean = mean;
            this.Variance = variance;
            this.Samples = samples;
        }
        #endregion

        #region public properties
        public int ID { get; set; }

        public long From { get; set; }

        public long To { get; set; }

        /// <summary>
        /// Mean and Variance are stored as given; the constructor does not check that they have the
        /// same length.
        /// </summary>
        public T[] Mean { get; set; }

        public T[] Variance { get; set; }

        // number of cutouts averaged
        public int Samples { get; set; }
        #endregion
    }
}
