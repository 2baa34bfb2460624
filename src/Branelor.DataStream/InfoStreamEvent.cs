/*
 * Stream description whose entities are events, with event sub types.
 */
namespace Branelor.DataStream
{
    public class InfoStreamEvent : InfoStream<InfoEvent, enEventSubType>
    {
    }
}
