namespace Branelor.DataStream
{
    // sample type a channel is stored as
    public enum enRawDataType
    {
        SHORT,
        INTEGER,
        LONG,
        FLOAT,
        DOUBLE
    }
}
