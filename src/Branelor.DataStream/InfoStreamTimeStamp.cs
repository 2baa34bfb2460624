/*
 * Stream description whose entities are timestamp entities, with timestamp sub types.
 */
namespace Branelor.DataStream
{
    public class InfoStreamTimeStamp : InfoStream<InfoTimeStamp, enTimeStampSubType>
    {
    }
}
