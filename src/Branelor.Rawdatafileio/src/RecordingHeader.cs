/*
 * Holds the metadata of one recording: a dictionary per stream type, each keyed by stream Guid,
 * plus file positions and per-entity sample bookkeeping. Each Add...Stream call registers a stream
 * and an empty entity map for it. The matching Add...Entity call then appends an entity and gives
 * it the next number from a counter shared by all stream types. That internal number links a
 * stream's own entity ID to EntitySizes and FPosFirstEntityChunk, and SetSize and GetSize
 * translate (stream, id) through EntityMap. Entities can only be added after their stream, and
 * lookups return -1, false, None or an empty list when nothing matches.
 */
using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    // container class for all contents of a single recording
    public class RecordingHeader
    {
        #region private fields
        /// <summary>
        /// Running entity counter, starting at 0 so the first entity gets 1. It is incremented
        /// before use, shared across every stream of every type, and never reset, so internal
        /// numbers are unique within one header. Example: analog channels 0 and 1 in stream A get 1
        /// and 2, and a frame added next in stream B gets 3.
        /// </summary>
        private Int32 entity;
        #endregion

        #region constructor
        public RecordingHeader()
        {
            // -1 marks file positions, IDs and times that have not been set yet, matching the -1
            // that GetSize, GetTick and GetFPosFirstDataChunk return for "unknown".
            this.FPosFirstChunk = -1;
            this.FPosNextRecordingHdr = -1;
            this.FPosEntitySizes = -1;
            this.RecordingID = -1;
            this.RecordingType = "";
            this.EntityMap = new Dictionary<Guid, Dictionary<Int32, Int32>>();
            this.AnalogStreams = new Dictionary<Guid, InfoStreamAnalog>();
            this.FrameStreams = new Dictionary<Guid, InfoStreamFrame>();
            this.SegmentStreams = new Dictionary<Guid, InfoStreamSegment>();
            this.EventStreams = new Dictionary<Guid, InfoStreamEvent>();
            this.TimeStampStreams = new Dictionary<Guid, InfoStreamTimeStamp>();
            this.Label = "";
            this.Comment = "";
            this.TimeStamp = -1;
            this.Duration = -1;
        }
        #endregion

        #region private properties
        /// <summary>
        /// These file offsets stay at -1 until they are assigned; this class never changes them
        /// itself.
        /// </summary>
        internal Int64 FPosFirstChunk { get; set; }
        internal Int64 FPosNextRecordingHdr { get; set; }
        internal Int64 FPosEntitySizes { get; set; }
        // keeps track of identification number for every entity in every stream
        internal Dictionary<Guid, Dictionary<Int32, Int32>> EntityMap { get; private set; }
        // contains sample indexes for every entity in every stream
        internal Dictionary<Int32, Int64[,]> Index = new Dictionary<Int32, Int64[,]>();
        /// <summary>
        /// Keyed by the internal entity number from EntityMap, not by the stream's own entity ID;
        /// read through GetFPosFirstDataChunk.
        /// </summary>
        internal Dictionary<Int32, Int64> FPosFirstEntityChunk = new Dictionary<Int32, Int64>();
        // contains sample count for every entity in every stream
        internal Dictionary<Int32, Int64> EntitySizes = new Dictionary<Int32, Int64>();
        #endregion

        #region public methods
        // adds new analog stream as described by given analog stream data
        public void AddAnalogStream(Guid stream, Guid sourceStream, enAnalogSubType subType, string streamLabel)
        {
            // A repeated stream Guid is ignored, and the first description is kept. The same check
            // appears in every Add...Stream method.
            if (this.AnalogStreams.ContainsKey(stream)) return;
            InfoStreamAnalog streamInfo = new InfoStreamAnalog();
            streamInfo.Stream = stream;
            streamInfo.StreamType = enStreamType.Analog;
            streamInfo.DataSubType = subType;
            streamInfo.SourceStream = sourceStream;
            streamInfo.Label = streamLabel;
            // EntityMap is checked separately because it is shared by all stream types. A Guid
            // added both as analog and as frame gets two descriptions but a single entity map.
            this.AnalogStreams.Add(streamInfo.Stream, streamInfo);
            // add entity map for stream
            if (!this.EntityMap.ContainsKey(stream)) this.EntityMap.Add(stream, new Dictionary<int, int>());
        }

        // add new analog stream channel
        public void AddAnalogStreamChannel(Guid stream, InfoChannel info)
        {
            // The stream must already be added, or the indexers below throw KeyNotFoundException.
            // The counter advances even when info.ID is already mapped for this stream. In that
            // case the earlier number stays in EntityMap, and the new number only gets a zero size
            // entry.
            entity++;
            this.AnalogStreams[stream].Entities.Add(info);
            if (!this.EntityMap[stream].ContainsKey(info.ID))
                this.EntityMap[stream].Add(info.ID, this.entity);
            // Seeding the size with 0 lets GetSize tell a registered entity with no samples (0)
            // from an unknown one (-1).
            if (!this.EntitySizes.ContainsKey(entity)) this.EntitySizes.Add(entity, 0);
        }

        // add new frame stream
        public void AddFrameStream(Guid stream, Guid sourceStream, enFrameSubType subType, string streamLabel)
        {
            if (this.FrameStreams.ContainsKey(stream)) return;
            InfoStreamFrame streamInfo = new InfoStreamFrame();
            streamInfo.Stream = stream;
            streamInfo.StreamType = enStreamType.Frame;
            streamInfo.DataSubType = subType;
            streamInfo.SourceStream = sourceStream;
            streamInfo.Label = streamLabel;
            this.FrameStreams.Add(streamInfo.Stream, streamInfo);
            // add entity map for stream
            if (!this.EntityMap.ContainsKey(stream)) this.EntityMap.Add(stream, new Dictionary<int, int>());
        }

        // add new frame stream entity
        public void AddFrameStreamEntity(Guid stream, InfoFrame info)
        {
            // Frame entities draw from the same counter as the other types, so their numbers
            // continue after any analog channels added earlier.
            entity++;
            this.FrameStreams[stream].Entities.Add(info);
            if (!this.EntityMap[stream].ContainsKey(info.ID))
                this.EntityMap[stream].Add(info.ID, this.entity);
            if (!this.EntitySizes.ContainsKey(entity)) this.EntitySizes.Add(entity, 0);
        }

        // add new event stream
        public void AddEventStream(Guid stream, Guid sourceStream, enEventSubType subType, string streamLabel)
        {
            if (this.EventStreams.ContainsKey(stream)) return;
            InfoStreamEvent streamInfo = new InfoStreamEvent();
            streamInfo.Stream = stream;
            streamInfo.StreamType = enStreamType.Event;
            streamInfo.DataSubType = subType;
            streamInfo.SourceStream = sourceStream;
            streamInfo.Label = streamLabel;
            this.EventStreams.Add(streamInfo.Stream, streamInfo);
            // add entity map for stream
            if (!this.EntityMap.ContainsKey(stream)) this.EntityMap.Add(stream, new Dictionary<int, int>());
        }

        // add new event stream entity
        public void AddEventStreamEntity(Guid stream, InfoEvent info)
        {
            // Same numbering scheme as the analog and frame entities; the stream must already be
            // in EventStreams.
            entity++;
            this.EventStreams[stream].Entities.Add(info);
            if (!this.EntityMap[stream].ContainsKey(info.ID))
                this.EntityMap[stream].Add(info.ID, this.entity);
            if (!this.EntitySizes.ContainsKey(entity)) this.EntitySizes.Add(entity, 0);
        }

        // add new timestamp stream
        public void AddTimeStampStream(Guid stream, Guid sourceStream, enTimeStampSubType subType, string streamLabel)
        {
            if (this.TimeStampStreams.ContainsKey(stream)) return;
            InfoStreamTimeStamp streamInfo = new InfoStreamTimeStamp();
            streamInfo.Stream = stream;
            streamInfo.StreamType = enStreamType.TimeStamp;
            streamInfo.DataSubType = subType;
            streamInfo.SourceStream = sourceStream;
            streamInfo.Label = streamLabel;
            this.TimeStampStreams.Add(streamInfo.Stream, streamInfo);
            // add entity map for stream
            if (!this.EntityMap.ContainsKey(stream)) this.EntityMap.Add(stream, new Dictionary<int, int>());
        }

        // add new timestamp stream entity
        public void AddTimeStampStreamEntity(Guid stream, InfoTimeStamp info)
        {
            // Same numbering scheme; the stream must already be in TimeStampStreams.
            entity++;
            this.TimeStampStreams[stream].Entities.Add(info);
            if (!this.EntityMap[stream].ContainsKey(info.ID))
                this.EntityMap[stream].Add(info.ID, this.entity);
            if (!this.EntitySizes.ContainsKey(entity)) this.EntitySizes.Add(entity, 0);
        }

        // add new segment stream 
        public void AddSegmentStream(Guid stream, Guid sourceStream, enSegmentSubType subType, string streamLabel)
        {
            if (this.SegmentStreams.ContainsKey(stream)) return;
            InfoStreamSegment streamInfo = new InfoStreamSegment();
            streamInfo.Stream = stream;
            streamInfo.StreamType = enStreamType.Segment;
            streamInfo.DataSubType = subType;
            streamInfo.SourceStream = sourceStream;
            streamInfo.Label = streamLabel;
            this.SegmentStreams.Add(streamInfo.Stream, streamInfo);
            // add entity map for stream
            if (!this.EntityMap.ContainsKey(stream)) this.EntityMap.Add(stream, new Dictionary<int, int>());
        }

        // add segment to segment stream
        public void AddSegmentStreamEntity(Guid stream, InfoSegment info)
        {
            // Same numbering scheme; the stream must already be in SegmentStreams.
            entity++;
            this.SegmentStreams[stream].Entities.Add(info);
            if (!this.EntityMap[stream].ContainsKey(info.ID))
                this.EntityMap[stream].Add(info.ID, this.entity);
            if (!this.EntitySizes.ContainsKey(entity)) this.EntitySizes.Add(entity, 0);
        }

        /// <summary>
        /// The order of checks decides the result when one Guid is registered under several types;
        /// for example, analog wins over frame.
        /// </summary>
        public enStreamType GetStreamType(Guid stream)
        {
            if (this.AnalogStreams.ContainsKey(stream)) return enStreamType.Analog;
            if (this.FrameStreams.ContainsKey(stream)) return enStreamType.Frame;
            if (this.TimeStampStreams.ContainsKey(stream)) return enStreamType.TimeStamp;
            if (this.EventStreams.ContainsKey(stream)) return enStreamType.Event;
            if (this.SegmentStreams.ContainsKey(stream)) return enStreamType.Segment;
            return enStreamType.None;
        }

        // set number of samples for a stream entity
        public void SetSize(Guid stream, Int32 id, Int64 size)
        {
            // An unknown stream or ID is ignored. Otherwise the size is overwritten, or added if
            // the entity number has no entry yet.
            if (this.EntityMap.ContainsKey(stream))
            {
                if (this.EntityMap[stream].ContainsKey(id))
                {
                    Int32 entity = this.EntityMap[stream][id];
                    if (this.EntitySizes.ContainsKey(entity))
                        this.EntitySizes[entity] = size;
                    else
                        this.EntitySizes.Add(entity, size);
                }
            }
        }

        // get number of samples for a stream entity
        public Int64 GetSize(Guid stream, Int32 id)
        {
            // -1 means the stream, ID or size entry is unknown, which differs from the 0 set when
            // an entity is added.
            Int64 result = -1;
            if (this.EntityMap.ContainsKey(stream))
            {
                if (this.EntityMap[stream].ContainsKey(id))
                {
                    Int32 entity = this.EntityMap[stream][id];
                    if (this.EntitySizes.ContainsKey(entity))
                        return this.EntitySizes[entity];
                }
            }
            return result;
        }

        /// <summary>
        /// Only analog, frame and segment streams carry a tick here. Timestamp and event streams,
        /// unknown streams and missing IDs all fall through to -1, because the branches are an
        /// else-if chain.
        /// </summary>
        internal Int64 GetTick(Guid stream, Int32 id)
        {
            // analog streams
            if (this.AnalogStreams.ContainsKey(stream))
            {
                var si = this.AnalogStreams[stream];
                // Analog entities are read as InfoBaseAnalog, so only the tick from that base type
                // is used.
                InfoBaseAnalog info = si.Entities.GetItem(id);
                if (info != null) return info.Tick;
            }
            // frame streams
            else if (this.FrameStreams.ContainsKey(stream))
            {
                var si = this.FrameStreams[stream];
                InfoFrame info = si.Entities.GetItem(id);
                if (info != null) return info.Tick;
            }
            // segment streams
            else if (this.SegmentStreams.ContainsKey(stream))
            {
                var si = this.SegmentStreams[stream];
                InfoSegment info = si.Entities.GetItem(id);
                if (info != null)
                {
                    // A segment has no tick of its own. It reports the tick of whichever source
                    // channel the dictionary enumerates first, and -1 when it has no source
                    // channels.
                    List<Int32> tmpIDs = new List<int>(info.SourceChannels.Keys);
                    if (tmpIDs.Count > 0) return info.SourceChannels[tmpIDs[0]].Tick;
                }
            }
            return -1;
        }

        /// <summary>
        /// Each branch returns a new list built from the stream's IDs, so callers can change it
        /// without touching the header. An unknown stream yields an empty list.
        /// </summary>
        internal List<Int32> GetIDs(Guid stream)
        {
            List<Int32> result = new List<int>();
            // analog streams
            if (this.AnalogStreams.ContainsKey(stream))
            {
                result = new List<int>(this.AnalogStreams[stream].Entities.GetIDs());
            }
            // frame streams
            else if (this.FrameStreams.ContainsKey(stream))
            {
                result = new List<int>(this.FrameStreams[stream].Entities.GetIDs());
            }
            // time stamp streams
            else if (this.TimeStampStreams.ContainsKey(stream))
            {
                result = new List<int>(this.TimeStampStreams[stream].Entities.GetIDs());
            }
            // event streams
            else if (this.EventStreams.ContainsKey(stream))
            {
                result = new List<int>(this.EventStreams[stream].Entities.GetIDs());
            }
            // segment streams
            else if (this.SegmentStreams.ContainsKey(stream))
            {
                result = new List<int>(this.SegmentStreams[stream].Entities.GetIDs());
            }
            return result;
        }

        /// <summary>
        /// Asks the stream's entity collection rather than EntityMap. After normal Add...Entity
        /// calls both hold the same IDs for a stream.
        /// </summary>
        public bool ContainsEntity(Guid stream, Int32 id)
        {
            if (this.AnalogStreams.ContainsKey(stream))
            {
                return this.AnalogStreams[stream].Entities.Contains(id);
            }
            // frame streams
            else if (this.FrameStreams.ContainsKey(stream))
            {
                return this.FrameStreams[stream].Entities.Contains(id);
            }
            // time stamp streams
            else if (this.TimeStampStreams.ContainsKey(stream))
            {
                return this.TimeStampStreams[stream].Entities.Contains(id);
            }
            // event streams
            else if (this.EventStreams.ContainsKey(stream))
            {
                return this.EventStreams[stream].Entities.Contains(id);
            }
            // segment streams
            else if (this.SegmentStreams.ContainsKey(stream))
            {
                return this.SegmentStreams[stream].Entities.Contains(id);
            }
            return false;
        }

        /// <summary>
        /// Follows the same pattern as GetTick: timestamp and event streams, unknown streams and
        /// missing IDs give -1. A segment takes the byte width of its first enumerated source
        /// channel.
        /// </summary>
        internal Int32 GetRawDataBytes(Guid stream, Int32 id)
        {
            // analog streams
            if (this.AnalogStreams.ContainsKey(stream))
            {
                var si = this.AnalogStreams[stream];
                InfoChannel info = si.Entities.GetItem(id);
                if (info != null) return info.RawDataBytes;
            }
            // frame streams
            else if (this.FrameStreams.ContainsKey(stream))
            {
                var si = this.FrameStreams[stream];
                InfoFrame info = si.Entities.GetItem(id);
                if (info != null) return info.RawDataBytes;
            }
            // segment streams
            else if (this.SegmentStreams.ContainsKey(stream))
            {
                var si = this.SegmentStreams[stream];
                InfoSegment info = si.Entities.GetItem(id);
                if (info != null)
                {
                    List<Int32> tmpIDs = new List<int>(info.SourceChannels.Keys);
                    // The segment reports the width of one source channel only, so this assumes
                    // its source channels share one width.
                    if (tmpIDs.Count > 0) return info.SourceChannels[tmpIDs[0]].RawDataBytes;
                }
            }
            return -1;
        }

        public Int32 RecordingID { get; set; }

        public string RecordingType { get; set; }

        /// <summary>
        /// The setter is private, so callers can add to or change the contents of these stream
        /// dictionaries but cannot replace them.
        /// </summary>
        public Dictionary<Guid, InfoStreamAnalog> AnalogStreams { get; private set; }

        public Dictionary<Guid, InfoStreamFrame> FrameStreams { get; private set; }

        public Dictionary<Guid, InfoStreamSegment> SegmentStreams { get; private set; }

        public Dictionary<Guid, InfoStreamEvent> EventStreams { get; private set; }

        public Dictionary<Guid, InfoStreamTimeStamp> TimeStampStreams { get; private set; }

        public string Label { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// Both TimeStamp and Duration stay at -1 until set, and nothing in this class computes
        /// them.
        /// </summary>
        public Int64 TimeStamp { get; set; }

        public Int64 Duration { get; set; }

        /// <summary>
        /// Takes the internal entity number from EntityMap, not the stream's own ID, and returns -1
        /// when no first-chunk position has been recorded for it.
        /// </summary>
        internal Int64 GetFPosFirstDataChunk(Int32 entity)
        {
            Int64 result = -1;
            if (this.FPosFirstEntityChunk.ContainsKey(entity))
            {
                result = this.FPosFirstEntityChunk[entity];
            }
            return result;
        }
        #endregion
    }
}
