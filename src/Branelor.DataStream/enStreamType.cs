namespace Branelor.DataStream
{
    // kind of a stream; the file names a kind in capitals, the recording header in the other spelling
    public enum enStreamType
    {
        None,
        CHANNEL,
        FRAME,
        EVENT,
        SEGMENT,
        TIMESTAMP,
        Analog = CHANNEL,
        Frame = FRAME,
        Event = EVENT,
        Segment = SEGMENT,
        TimeStamp = TIMESTAMP
    }
}
