namespace Branelor.DataStream
{
    // data sub type of a segment stream; INTEGER_WITH_PREPEND streams hold averages, the others cutouts
    public enum enSegmentSubType
    {
        INTEGER,
        INTEGER_IN_SEGMENT,
        INTEGER_WITH_PREPEND
    }
}
