/*
 * Stream description whose entities are segments, with segment sub types.
 */
namespace Branelor.DataStream
{
    public class InfoStreamSegment : InfoStream<InfoSegment, enSegmentSubType>
    {
    }
}
