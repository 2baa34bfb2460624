namespace Branelor.DataStream
{
    // physical unit of a channel or of the tick
    public enum enUnit
    {
        VOLT,
        AMPERE,
        SECOND
    }
}
