namespace Branelor.DataStream
{
    // data sub type of a timestamp stream
    public enum enTimeStampSubType
    {
        LONG
    }
}
