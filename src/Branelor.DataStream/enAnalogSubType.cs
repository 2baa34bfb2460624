namespace Branelor.DataStream
{
    // data sub type of an analog stream
    public enum enAnalogSubType
    {
        INTEGER
    }
}
