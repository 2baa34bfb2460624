namespace Branelor.DataStream
{
    // kind of a segment: a single cutout or the average of cutouts
    public enum enSegmentType
    {
        CUTOUT,
        AVERAGE
    }
}
