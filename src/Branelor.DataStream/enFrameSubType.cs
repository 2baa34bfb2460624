namespace Branelor.DataStream
{
    // data sub type of a frame stream
    public enum enFrameSubType
    {
        LONG
    }
}
