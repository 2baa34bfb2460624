namespace Branelor.DataStream
{
    // physical unit with its decimal exponent, e.g. VOLT and -9 for nV
    public class Unit
    {
        #region constructor
        public Unit(enUnit type, int exponent)
        {
            this.Type = type;
            this.Exponent = exponent;
        }
        #endregion

        #region public properties
        public enUnit Type { get; set; }

        public int Exponent { get; set; }
        #endregion
    }
}
