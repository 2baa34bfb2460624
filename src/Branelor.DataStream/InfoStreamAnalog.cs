/*
 * Stream description whose entities are analog channels, with analog sub types.
 */
namespace Branelor.DataStream
{
    public class InfoStreamAnalog : InfoStream<InfoChannel, enAnalogSubType>
    {
    }
}
