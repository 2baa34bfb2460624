namespace Branelor.DataStream
{
    // data sub type of an event stream
    public enum enEventSubType
    {
        INTEGER
    }
}
