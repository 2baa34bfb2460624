/*
 * Stream description whose entities are frames, with frame sub types.
 */
namespace Branelor.DataStream
{
    public class InfoStreamFrame : InfoStream<InfoFrame, enFrameSubType>
    {
    }
}
