/*
 * Writes a recording file made of fixed-width text fields with binary payloads in between: one
 * file header, then any number of recording headers, each followed by data chunks and closed by an
 * entity-size table and per-entity indexes. Each fixed-width field starts as a "-1" placeholder
 * and its position is saved. Later calls seek back to that position, overwrite the field with a
 * real file offset, and return to the end of the file. The required call order is Open,
 * WriteFileHdr, then for each recording WriteRecordingHdr, any number of the Write* data methods,
 * and FinishRecording, and finally Close. Data chunks form two doubly linked lists, one across all
 * entities and one per entity, and every tenth or hundredth chunk of an entity is also recorded in
 * that entity's index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;

using Branelor.DataStream;

namespace Branelor.RawDataFileIO {
  /// <summary>
  /// All public writing methods share one stream position, because each of them seeks back to patch
  /// earlier fields. They therefore run under writeLock. Open and Close do not take the lock.
  /// </summary>
  public class Writer : DataIO, IWriter {

    /// <summary>
    /// FileMode.Create replaces any existing file, so all placeholder positions are relative to an
    /// empty file.
    /// </summary>
    public void Open(string fileName) {
      file = new BinaryWriter(File.Open(fileName, FileMode.Create));
    }

    public void Close() {
      file.Close();
    }

    /// <summary>
    /// Must be the first write after Open, because WriteRecordingHdr seeks to the
    /// FPosFirstRecordingHdr field whose position is saved here.
    /// </summary>
    public void WriteFileHdr(FileHeader hdr) {
      lock (writeLock) {
        WriteField(50, "FileID", Magic);
        WriteField(50, "FileVersion", 18.ToString());
        // Saved so that the first WriteRecordingHdr can overwrite this "-1" with the offset of the
        // first recording header.
        hdrFPosFirstRecordingHdr = file.BaseStream.Position;
        WriteField(50, "FPosFirstRecordingHdr", (-1).ToString());
        WriteField(100, "MeaName", hdr.MeaName);
        WriteField(50, "MeaSN", hdr.MeaSN);
        WriteField(100, "MeaLayout", hdr.MeaLayout);
        DateTime date = new DateTime(hdr.DateTicks);
        WriteField(50, "Date", date.ToString(CultureInfo.InvariantCulture));
        WriteField(50, "DateTicks", hdr.DateTicks.ToString());
        WriteField(50, "ProgramName", hdr.ProgramName);
        WriteField(50, "ProgramVersion", hdr.ProgramVersion);
        WriteField(50, "Guid", hdr.Guid.ToString());
        WriteField(50, "TickUnit", hdr.TickUnit.Type.ToString());
        WriteField(50, "TickUnitExponent", hdr.TickUnit.Exponent.ToString());
        // fieldCommentSize is inherited. Comments longer than that width are clipped by
        // WriteField.
        WriteField(fieldCommentSize, "Comment", hdr.Comment);
        WriteField(50, "CheckSum", hdr.CheckSum.ToString());
      }
    }

    /// <summary>
    /// The stream must sit at the end of the file. WriteFileHdr and FinishRecording both leave it
    /// there, so the new header's offset is simply the current position.
    /// </summary>
    public void WriteRecordingHdr(RecordingHeader hdr) {
      lock (writeLock) {
        // at this point the underlying stream of the writer sits at the start of the contents (c.f. WriteFileHdr(), FinishRecording())
        recordingHdr = hdr;

        // reset addition variables
        fPosPrevSegmentHdr = -1;
        // The per-entity dictionaries are refilled with Add by the stream writers below. Without
        // this clearing, a second recording would throw on duplicate entity keys and would link
        // its chunks to the previous recording's chunks.
        fPosPrevChSegmentHdr.Clear();
        hdrFPosNextSegmentHdr = -1;
        hdrFPosNextChSegmentHdr.Clear();
        hdrFPosIndex.Clear();
        fPosIndex.Clear(); 
        index.Clear();
        indexCount.Clear();
        indexInterval.Clear();

        // write new recording header
        fPosNextRecordingHdr = file.BaseStream.Position;

        // hdrFPosNextRecordingHdr is not reset above, so after the first recording it still points
        // into the previous recording header. This chains recordings. The first recording is
        // instead linked from the file header.
        if (hdrFPosNextRecordingHdr != -1) {
          file.BaseStream.Seek(hdrFPosNextRecordingHdr, SeekOrigin.Begin);
          WriteField(50, "FPosNextRecordingHdr", fPosNextRecordingHdr.ToString());
          // The patch above moved the stream back into earlier data, so it must return to the end
          // before the new header is appended.
          file.BaseStream.Seek(0, SeekOrigin.End);
        } else {
          file.BaseStream.Seek(hdrFPosFirstRecordingHdr, SeekOrigin.Begin);
          WriteField(50, "FPosFirstRecordingHdr", fPosNextRecordingHdr.ToString());
          file.BaseStream.Seek(0, SeekOrigin.End);
        }

        WriteField(50, "RecordingID", hdr.RecordingID.ToString());
        // The first data chunk's UpdateFilePointer overwrites this FPosNext field, which links the
        // recording header to its first chunk.
        hdrFPosNextSegmentHdr = file.BaseStream.Position;
        WriteField(50, "FPosNext", (-1).ToString());
        // Kept beyond this recording, so the next WriteRecordingHdr can fill in where the
        // following recording starts.
        hdrFPosNextRecordingHdr = file.BaseStream.Position;
        WriteField(50, "FPosNextRecordingHdr", (-1).ToString());
        hdrFPosEntitySizes = file.BaseStream.Position;
        WriteField(50, "FPosEntitySizes", (-1).ToString());
        WriteField(50, "RecordingType", hdr.RecordingType);
        WriteField(50, "TimeStamp", hdr.TimeStamp.ToString());
        // The Duration known now is written provisionally. FinishRecording overwrites it at this
        // saved position with the final value.
        hdrFPosDuration = file.BaseStream.Position;
        WriteField(50, "Duration", hdr.Duration.ToString());
        WriteField(200, "Label", hdr.Label);
        {
          // Total number of stream blocks that follow. For example, 2 analog streams plus 1 event
          // stream gives "Streams=3".
          int count = 0;
          count += hdr.FrameStreams.Count;
          count += hdr.AnalogStreams.Count;
          count += hdr.EventStreams.Count;
          count += hdr.SegmentStreams.Count;
          count += hdr.TimeStampStreams.Count;
          WriteField(50, "Streams", count.ToString());
        }

        // write InfoStreams

        WriteRecordingHeaderFrameStreams(hdr);
        // Stream blocks follow in this fixed order: frame, analog, event, segment, timestamp. Each
        // entity in a block registers its placeholder positions and index state.
        WriteRecordingHeaderAnalogStreams(hdr);
        WriteRecordingHeaderEventStreams(hdr);
        WriteRecordingHeaderSegmentStreams(hdr);
        WriteRecordingHeaderTimeStampStreams(hdr);

        WriteField(fieldCommentSize, "Comment", hdr.Comment);
      }
    }


    /// <summary>
    /// For each frame entity, writes its geometry, ADC settings, conversion factors and filters.
    /// Saves the positions of its FPosNextID and FPosIndex placeholders and sets up an index that
    /// takes one chunk in every 100.
    /// </summary>
    private void WriteRecordingHeaderFrameStreams(RecordingHeader hdr) {

      foreach (Guid stream in hdr.FrameStreams.Keys) {
        WriteField(50, "Stream", hdr.FrameStreams[stream].Stream.ToString());
        WriteField(50, "DataType", hdr.FrameStreams[stream].StreamType.ToString());
        WriteField(50, "SubDataType", hdr.FrameStreams[stream].DataSubType.ToString());
        WriteField(200, "Label", hdr.FrameStreams[stream].Label);
        WriteField(100, "SourceStream", hdr.FrameStreams[stream].SourceStream.ToString());
        Dictionary<int, InfoFrame> frames = hdr.FrameStreams[stream].Entities.GetItems();
        WriteField(50, "Entities", frames.Count.ToString());

        foreach (InfoFrame frame in frames.Values) {
          // Maps the stream-local ID to the file-wide entity number. If two items map to the same
          // entity, the Add calls below throw ArgumentException.
          int entity = hdr.EntityMap[stream][frame.ID];
          fPosPrevChSegmentHdr.Add(entity, -1);
          WriteField(50, "Entity", entity.ToString());
          // Points at the FPosNextID placeholder. The entity's first data chunk overwrites it,
          // linking the header to that chunk.
          hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosNextID", (-1).ToString());
          hdrFPosIndex.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosIndex", (-1).ToString());
          WriteField(50, "ReferenceLeft", frame.ReferenceFrame.Left.ToString());
          WriteField(50, "ReferenceTop", frame.ReferenceFrame.Top.ToString());
          WriteField(50, "ReferenceRight", frame.ReferenceFrame.Right.ToString());
          WriteField(50, "ReferenceBottom", frame.ReferenceFrame.Bottom.ToString());
          WriteField(50, "FrameID", frame.ID.ToString());
          WriteField(50, "GroupID", frame.GroupID.ToString());
          WriteField(200, "Label", frame.Label);
          WriteField(50, "Left", frame.Frame.Left.ToString());
          WriteField(50, "Top", frame.Frame.Top.ToString());
          WriteField(50, "Right", frame.Frame.Right.ToString());
          WriteField(50, "Bottom", frame.Frame.Bottom.ToString());
          WriteField(50, "RawDataType", frame.RawDataType.ToString());
          WriteField(50, "ADZero", frame.ADZero.ToString());
          WriteField(50, "ADCBits", frame.ADCBits.ToString());
          WriteField(50, "Unit", frame.Unit.Type.ToString());
          WriteField(50, "Exponent", frame.Unit.Exponent.ToString());

          List<Location> sensors = frame.GetSelectedSensors();
          WriteField(50, "ConversionFactors", sensors.Count.ToString());
          // Covers the whole Frame rectangle with x as the outer loop. For example, Left=0,
          // Right=1, Top=0, Bottom=1 yields factors for (0,0), (0,1), (1,0), (1,1), separated by
          // spaces.
          string conversionFactors = "";
          for (int x = frame.Frame.Left; x <= frame.Frame.Right; x++) {
            for (int y = frame.Frame.Top; y <= frame.Frame.Bottom; y++) {
              conversionFactors += frame.GetSensorConversionFactor(x, y) + " ";
            }
          }
          conversionFactors = conversionFactors.TrimEnd(' ');
          // The string has no fixed width, so it goes out as a variable-length field preceded by
          // its own FieldSize.
          WriteField(conversionFactors);

          WriteField(50, "Tick", frame.Tick.ToString());
          WriteField(50, "HighPassFilterType", frame.HighPassFilterType);
          WriteField(50, "HighPassFilterOrder", frame.HighPassFilterOrder.ToString());
          // Formats with the en-US culture so the decimal separator is always '.' whatever the
          // thread's culture is.
          WriteField(50, "HighPassFilterCutOffFrequency", frame.HighPassFilterCutOffFrequency.ToString(culture));
          WriteField(50, "LowPassFilterType", frame.LowPassFilterType);
          WriteField(50, "LowPassFilterOrder", frame.LowPassFilterOrder.ToString());
          WriteField(50, "LowPassFilterCutOffFrequency", frame.LowPassFilterCutOffFrequency.ToString(culture));

          // initialize channel data index
          index.Add(entity, new List<long>());
          indexCount.Add(entity, 0);
          // Frames are indexed every 100th chunk, the other entity kinds every 10th.
          // WriteDataHeader reads this interval.
          indexInterval.Add(entity, 100);
        }
      }
    }

    /// <summary>
    /// Same entity bookkeeping as for frames. The channel description comes from WriteChannelInfo,
    /// and the index takes every 10th chunk.
    /// </summary>
    private void WriteRecordingHeaderAnalogStreams(RecordingHeader hdr) {

      foreach (Guid stream in hdr.AnalogStreams.Keys) {
        WriteField(50, "Stream", hdr.AnalogStreams[stream].Stream.ToString());
        WriteField(50, "DataType", hdr.AnalogStreams[stream].StreamType.ToString());
        WriteField(50, "SubDataType", hdr.AnalogStreams[stream].DataSubType.ToString());
        WriteField(200, "Label", hdr.AnalogStreams[stream].Label);
        WriteField(100, "SourceStream", hdr.AnalogStreams[stream].SourceStream.ToString());
        Dictionary<int, InfoChannel> channels = hdr.AnalogStreams[stream].Entities.GetItems();
        WriteField(50, "Entities", channels.Count.ToString());

        foreach (InfoChannel channel in channels.Values) {
          int entity = hdr.EntityMap[stream][channel.ID];
          fPosPrevChSegmentHdr.Add(entity, -1);
          WriteField(50, "Entity", entity.ToString());
          hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosNextID", (-1).ToString());
          hdrFPosIndex.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosIndex", (-1).ToString());

          // info channel
          WriteChannelInfo(channel);

          // initialize channel data index
          index.Add(entity, new List<long>());
          indexCount.Add(entity, 0);
          // With an interval of 10, chunks 0, 10, 20 and so on of this entity get an index entry.
          indexInterval.Add(entity, 10);
        }
      }
    }

    /// <summary>
    /// Event entities list their own identifiers and then a full WriteChannelInfo block for each
    /// source channel, after the SourceChannels count.
    /// </summary>
    private void WriteRecordingHeaderEventStreams(RecordingHeader hdr) {

      foreach (Guid stream in hdr.EventStreams.Keys) {
        WriteField(50, "Stream", hdr.EventStreams[stream].Stream.ToString());
        WriteField(50, "DataType", hdr.EventStreams[stream].StreamType.ToString());
        WriteField(50, "SubDataType", hdr.EventStreams[stream].DataSubType.ToString());
        WriteField(200, "Label", hdr.EventStreams[stream].Label);
        WriteField(100, "SourceStream", hdr.EventStreams[stream].SourceStream.ToString());
        Dictionary<int, InfoEvent> events = hdr.EventStreams[stream].Entities.GetItems();
        WriteField(50, "Entities", events.Count.ToString());

        foreach (InfoEvent dataEvent in events.Values) {
          int entity = hdr.EntityMap[stream][dataEvent.ID];
          fPosPrevChSegmentHdr.Add(entity, -1);
          WriteField(50, "Entity", entity.ToString());
          hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosNextID", (-1).ToString());
          hdrFPosIndex.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosIndex", (-1).ToString());
          WriteField(50, "EventID", dataEvent.ID.ToString());
          WriteField(50, "GroupID", dataEvent.GroupID.ToString());
          WriteField(200, "Label", dataEvent.Label);
          WriteField(50, "RawDataType", dataEvent.RawDataType.ToString());

          // source channel info
          WriteField(50, "SourceChannels", dataEvent.SourceChannels.Count.ToString());
          // A reader can know how many channel blocks follow only from the SourceChannels count
          // written just above.
          foreach (int channelID in dataEvent.SourceChannels.Keys) {
            InfoChannel sourceChannel = dataEvent.SourceChannels[channelID];
            WriteChannelInfo(sourceChannel);
          }

          // initialize channel data index
          index.Add(entity, new List<long>());
          indexCount.Add(entity, 0);
          indexInterval.Add(entity, 10);
        }
      }
    }

    /// <summary>
    /// Shared by analog entities and by the source channels of event, timestamp and segment
    /// entities, so any change alters all four layouts.
    /// </summary>
    private void WriteChannelInfo(InfoChannel sourceChannel) {
      WriteField(50, "ChID", sourceChannel.ID.ToString());
      WriteField(50, "GroupID", sourceChannel.GroupID.ToString());
      WriteField(200, "Label", sourceChannel.Label);
      WriteField(50, "RawDataType", sourceChannel.RawDataType.ToString());
      WriteField(50, "ADZero", sourceChannel.ADZero.ToString());
      WriteField(50, "ADCBits", sourceChannel.ADCBits.ToString());
      WriteField(50, "Unit", sourceChannel.Unit.Type.ToString());
      WriteField(50, "Exponent", sourceChannel.Unit.Exponent.ToString());
      WriteField(50, "ConversionFactor", sourceChannel.ConversionFactor.ToString());
      // Offset and ElectrodeGroup use 20-character fields. Longer values are clipped.
      WriteField(20, "Offset", sourceChannel.Offset.ToString());
      WriteField(20, "ElectrodeGroup", sourceChannel.ElectrodeGroup.ToString());
      WriteField(50, "Tick", sourceChannel.Tick.ToString());
      WriteField(50, "HighPassFilterType", sourceChannel.HighPassFilterType);
      WriteField(50, "HighPassFilterOrder", sourceChannel.HighPassFilterOrder.ToString());
      WriteField(50, "HighPassFilterCutOffFrequency", sourceChannel.HighPassFilterCutOffFrequency.ToString(culture));
      WriteField(50, "LowPassFilterType", sourceChannel.LowPassFilterType);
      WriteField(50, "LowPassFilterOrder", sourceChannel.LowPassFilterOrder.ToString());
      WriteField(50, "LowPassFilterCutOffFrequency", sourceChannel.LowPassFilterCutOffFrequency.ToString(culture));
    }

    /// <summary>
    /// Timestamp entities write their unit as UnitType/UnitExponent, followed by source channel
    /// blocks as events do.
    /// </summary>
    private void WriteRecordingHeaderTimeStampStreams(RecordingHeader hdr) {
      foreach (Guid stream in hdr.TimeStampStreams.Keys) {
        WriteField(50, "Stream", hdr.TimeStampStreams[stream].Stream.ToString());
        WriteField(50, "DataType", hdr.TimeStampStreams[stream].StreamType.ToString());
        WriteField(50, "SubDataType", hdr.TimeStampStreams[stream].DataSubType.ToString());
        WriteField(200, "Label", hdr.TimeStampStreams[stream].Label);
        WriteField(100, "SourceStream", hdr.TimeStampStreams[stream].SourceStream.ToString());
        Dictionary<int, InfoTimeStamp> timestamps = hdr.TimeStampStreams[stream].Entities.GetItems();
        WriteField(50, "Entities", timestamps.Count.ToString());

        foreach (InfoTimeStamp timestamp in timestamps.Values) {
          int entity = hdr.EntityMap[stream][timestamp.ID];
          fPosPrevChSegmentHdr.Add(entity, -1);
          WriteField(50, "Entity", entity.ToString());
          hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosNextID", (-1).ToString());
          hdrFPosIndex.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosIndex", (-1).ToString());
          WriteField(50, "TimeStampID", timestamp.ID.ToString());
          WriteField(50, "GroupID", timestamp.GroupID.ToString());
          WriteField(200, "Label", timestamp.Label);
          WriteField(50, "UnitType", timestamp.Unit.Type.ToString());
          WriteField(50, "UnitExponent", timestamp.Unit.Exponent.ToString());

          // source channel info
          WriteField(50, "SourceChannels", timestamp.SourceChannels.Count.ToString());
          foreach (int channelID in timestamp.SourceChannels.Keys) {
            InfoChannel sourceChannel = timestamp.SourceChannels[channelID];
            WriteChannelInfo(sourceChannel);
          }

          // initialize channel data index
          index.Add(entity, new List<long>());
          indexCount.Add(entity, 0);
          indexInterval.Add(entity, 10);
        }
      }
    }

    /// <summary>
    /// Segment entities add SegmentType, PreInterval and PostInterval before their source channel
    /// blocks.
    /// </summary>
    private void WriteRecordingHeaderSegmentStreams(RecordingHeader hdr) {
      foreach (Guid stream in hdr.SegmentStreams.Keys) {
        WriteField(50, "Stream", hdr.SegmentStreams[stream].Stream.ToString());
        WriteField(50, "DataType", hdr.SegmentStreams[stream].StreamType.ToString());
        WriteField(50, "SubDataType", hdr.SegmentStreams[stream].DataSubType.ToString());
        WriteField(200, "Label", hdr.SegmentStreams[stream].Label);
        WriteField(100, "SourceStream", hdr.SegmentStreams[stream].SourceStream.ToString());
        Dictionary<int, InfoSegment> segments = hdr.SegmentStreams[stream].Entities.GetItems();
        WriteField(50, "Entities", segments.Count.ToString());

        foreach (InfoSegment segment in segments.Values) {
          int entity = hdr.EntityMap[stream][segment.ID];
          fPosPrevChSegmentHdr.Add(entity, -1);
          WriteField(50, "Entity", entity.ToString());
          hdrFPosNextChSegmentHdr.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosNextID", (-1).ToString());
          hdrFPosIndex.Add(entity, file.BaseStream.Position);
          WriteField(50, "FPosIndex", (-1).ToString());
          WriteField(50, "SegmentID", segment.ID.ToString());
          WriteField(50, "GroupID", segment.GroupID.ToString());
          WriteField(50, "SegmentType", segment.SegmentType.ToString());
          WriteField(200, "Label", segment.Label);
          WriteField(50, "PreInterval", segment.PreInterval.ToString());
          WriteField(50, "PostInterval", segment.PostInterval.ToString());

          // source channel info
          WriteField(50, "SourceChannels", segment.SourceChannels.Count.ToString());
          foreach (int channelID in segment.SourceChannels.Keys) {
            InfoChannel sourceChannel = segment.SourceChannels[channelID];
            WriteChannelInfo(sourceChannel);
          }

          // initialize channel data index
          index.Add(entity, new List<long>());
          indexCount.Add(entity, 0);
          indexInterval.Add(entity, 10);
        }
      }
    }

    /// <summary>
    /// Appends the entity size table and one index block per entity, then patches FPosEntitySizes,
    /// Duration and each entity's FPosIndex in the recording header. Call it once per recording,
    /// because fPosIndex is cleared only by WriteRecordingHdr and a second call would Add duplicate
    /// keys.
    /// </summary>
    public void FinishRecording(long duration) {
      lock (writeLock) {
        fPosEntitySizes = file.BaseStream.Position;
        // Each size is what the Write* methods accumulated: samples for analog, stamps for
        // timestamp, chunks for the other kinds.
        WriteField(50, "EntitySizes", recordingHdr.EntitySizes.Count.ToString());
        foreach (int entity in recordingHdr.EntitySizes.Keys) {
          WriteField(50, "Entity", entity.ToString());
          WriteField(50, "Size", recordingHdr.EntitySizes[entity].ToString());
        }

        List<int> channels = new List<int>(index.Keys);
        for (int c = 0; c < channels.Count; c++) {
          int entity = channels[c];
          // The index list alternates timestamp and chunk position, 8 bytes each. Three index
          // entries therefore give 6 longs, which is 48 bytes in the machine's byte order.
          byte[] ind = new byte[index[entity].Count * 8];
          Buffer.BlockCopy(index[entity].ToArray(), 0, ind, 0, index[entity].Count * 8);
          fPosIndex.Add(entity, file.BaseStream.Position);
          WriteField(50, "EntityIndex", entity.ToString());
          // Size counts longs, not index entries, so it is always even.
          WriteField(50, "Size", index[entity].Count.ToString());
          file.Write(ind, 0, ind.Length);
        }

        // Reset to -1 after patching so that a later call does not overwrite the field again.
        if (hdrFPosEntitySizes != -1) {
          file.BaseStream.Seek(hdrFPosEntitySizes, SeekOrigin.Begin);
          WriteField(50, "FPosEntitySizes", fPosEntitySizes.ToString());
          hdrFPosEntitySizes = -1;
        }

        // Replaces the provisional Duration from WriteRecordingHdr. Only the first call after a
        // header has any effect.
        if (hdrFPosDuration != -1) {
          file.BaseStream.Seek(hdrFPosDuration, SeekOrigin.Begin);
          WriteField(50, "Duration", duration.ToString());
          hdrFPosDuration = -1;
        }

        // Fills each entity's FPosIndex placeholder in the recording header with its index block
        // offset.
        for (int c = 0; c < channels.Count; c++) {
          int entity = channels[c];
          file.BaseStream.Seek(hdrFPosIndex[entity], SeekOrigin.Begin);
          WriteField(50, "FPosIndex", fPosIndex[entity].ToString());
        }
        // Leaves the stream at the end, which WriteRecordingHdr requires.
        file.BaseStream.Seek(0, SeekOrigin.End);
      }
    }


    /// <summary>
    /// typeSize must be the byte size of T, and T must be a primitive type for Buffer.BlockCopy.
    /// For example, 1000 shorts with typeSize 2 are written as a Size=2000 payload.
    /// </summary>
    public void WriteAnalog<T>(Guid stream, int id, Int64 timeStamp, T[] data, int typeSize) where T : struct {
      lock (writeLock) {
        int entity = recordingHdr.EntityMap[stream][id];
        int byteSizeToWrite = data.Length * typeSize;
        // The buffer is reused and is reallocated only when the payload size changes, because the
        // whole buffer length is written.
        if (writeDataByteBuffer.Length != byteSizeToWrite) {
          writeDataByteBuffer = new byte[byteSizeToWrite];
        }
        Buffer.BlockCopy(data, 0, writeDataByteBuffer, 0, byteSizeToWrite);
        // Converting first and then writing the header keeps the chunk contiguous: chunk header,
        // TimeStamp, Size, raw bytes.
        WriteDataHeader(entity, timeStamp);

        WriteField(50, "TimeStamp", timeStamp.ToString());
        WriteField(50, "Size", byteSizeToWrite.ToString());
        file.Write(writeDataByteBuffer, 0, writeDataByteBuffer.Length);

        indexCount[entity]++;
        // Analog sizes count samples, so a 1000-sample chunk adds 1000. recordingHdr.EntitySizes
        // must already hold this entity.
        recordingHdr.EntitySizes[entity] += data.Length;
      }
    }

    /// <summary>
    /// Same layout as WriteAnalog and shares its buffer, but the entity size grows by one per frame
    /// chunk.
    /// </summary>
    public void WriteFrame<T>(Guid stream, int id, Int64 timeStamp, T[] data, int typeSize) where T : struct {
      lock (writeLock) {
        int entity = recordingHdr.EntityMap[stream][id];
        int byteSizeToWrite = data.Length * typeSize;
        if (writeDataByteBuffer.Length != byteSizeToWrite) {
          writeDataByteBuffer = new byte[byteSizeToWrite];
        }
        Buffer.BlockCopy(data, 0, writeDataByteBuffer, 0, byteSizeToWrite);
        WriteDataHeader(entity, timeStamp);

        WriteField(50, "TimeStamp", timeStamp.ToString());
        WriteField(50, "Size", byteSizeToWrite.ToString());
        file.Write(writeDataByteBuffer, 0, writeDataByteBuffer.Length);

        indexCount[entity]++;
        recordingHdr.EntitySizes[entity]++;
      }
    }

    /// <summary>
    /// Every array in data must have the length of the first one. Only the first entry sets
    /// byteSizeToWrite and the buffer size. If data is empty, Size=0 and SourceEntities=0 are
    /// written with no payloads.
    /// </summary>
    public void WriteSegment<T>(Guid stream, int id, Int64 timeStamp, Dictionary<int, T[]> data, int typeSize, int tag = -1) where T : struct {
      lock (writeLock) {
        int entity = recordingHdr.EntityMap[stream][id];

        int byteSizeToWrite = 0;
        // Only the first entry is looked at. The break stops after sizing the buffer.
        foreach (KeyValuePair<int, T[]> pair in data) {
          byteSizeToWrite = pair.Value.Length * typeSize;
          if (writeSegmentByteBuffer.Length != byteSizeToWrite) {
            writeSegmentByteBuffer = new byte[byteSizeToWrite];
          }
          break;
        }
        WriteDataHeader(entity, timeStamp);

        WriteField(50, "TimeStamp", timeStamp.ToString());
        WriteField(50, "Size", byteSizeToWrite.ToString());
        WriteField(50, "SourceEntities", data.Count.ToString());
        // Each source entity is written as a SourceEntity field followed by exactly
        // byteSizeToWrite bytes.
        foreach (KeyValuePair<int, T[]> pair in data) {
          Buffer.BlockCopy(pair.Value, 0, writeSegmentByteBuffer, 0, byteSizeToWrite);
          WriteField(50, "SourceEntity", pair.Key.ToString());
          file.Write(writeSegmentByteBuffer, 0, writeSegmentByteBuffer.Length);
        }

        // The tag follows the payloads. It is -1 when the caller passes none.
        WriteField(50, "Tag", tag.ToString());

        indexCount[entity]++;
        recordingHdr.EntitySizes[entity]++;
      }
    }

    /// <summary>
    /// Like WriteAnalog, with an extra Duration field and its own reusable buffer. The entity size
    /// counts events, not samples.
    /// </summary>
    public void WriteEvent<T>(Guid stream, int id, Int64 timeStamp, Int64 duration, T[] data, int typeSize) where T : struct {
      lock (writeLock) {
        int entity = recordingHdr.EntityMap[stream][id];
        int byteSizeToWrite = data.Length * typeSize;
        if (writeEventByteBuffer.Length != byteSizeToWrite) {
          writeEventByteBuffer = new byte[byteSizeToWrite];
        }
        Buffer.BlockCopy(data, 0, writeEventByteBuffer, 0, byteSizeToWrite);
        WriteDataHeader(entity, timeStamp);

        WriteField(50, "TimeStamp", timeStamp.ToString());
        WriteField(50, "Duration", duration.ToString());
        WriteField(50, "Size", byteSizeToWrite.ToString());
        file.Write(writeEventByteBuffer, 0, writeEventByteBuffer.Length);

        indexCount[entity]++;
        recordingHdr.EntitySizes[entity]++;
      }
    }

    /// <summary>
    /// The index key for this chunk is the start time "from". Size is the number of stamps, and the
    /// entity size grows by that count.
    /// </summary>
    public void WriteTimeStamp(Guid stream, int id, long from, long to, TimeStamp[] data) {
      lock (writeLock) {
        int entity = recordingHdr.EntityMap[stream][id];
        WriteDataHeader(entity, from);

        WriteField(50, "From", from.ToString());
        WriteField(50, "To", to.ToString());
        WriteField(50, "Size", data.Length.ToString());
        foreach (var stamp in data) {
          // Each stamp is written as binary Timestamp then Tag through BinaryWriter, with no
          // fixed-width text around them.
          file.Write(stamp.Timestamp);
          file.Write(stamp.Tag);
        }

        indexCount[entity]++;
        recordingHdr.EntitySizes[entity] += data.Length;
      }
    }

    /// <summary>
    /// stddev must hold at least as many elements as mean, because both copies use the byte count
    /// of mean.
    /// </summary>
    public void WriteAverage<T>(Guid stream, int id, Int64 from, Int64 to, T[] mean, T[] stddev, int samples, int typeSize) where T : struct {

      // The byte conversion runs before the lock, so copying large arrays does not block other
      // writers.
      int byteSizeToWrite = mean.Length * typeSize;
      byte[] meanBytes = new byte[byteSizeToWrite];
      byte[] stddevBytes = new byte[byteSizeToWrite];

      Buffer.BlockCopy(mean, 0, meanBytes, 0, byteSizeToWrite);
      Buffer.BlockCopy(stddev, 0, stddevBytes, 0, byteSizeToWrite);

      lock (writeLock) {
        int entity = recordingHdr.EntityMap[stream][id];
        WriteDataHeader(entity, from);

        // Index is the entity's chunk count before this write, so the entity's first average is
        // written with Index=0.
        WriteField(50, "Index", indexCount[entity].ToString());
        WriteField(50, "From", from.ToString());
        WriteField(50, "To", to.ToString());
        WriteField(50, "Samples", samples.ToString());

        // With an empty value WriteField writes only the name, here "Mean", as a marker before its
        // Size and bytes.
        WriteField(50, "Mean", "");
        WriteField(50, "Size", byteSizeToWrite.ToString());
        file.Write(meanBytes, 0, meanBytes.Length);
        WriteField(50, "StdDev", "");
        WriteField(50, "Size", byteSizeToWrite.ToString());
        file.Write(stddevBytes, 0, stddevBytes.Length);

        indexCount[entity]++;
        recordingHdr.EntitySizes[entity]++;
      }
    }

    /// <summary>
    /// Starts a chunk at the current end of the file. It patches the previous forward links to
    /// point here and writes new placeholders, which the next chunk or FinishRecording-independent
    /// links will fill in.
    /// </summary>
    private void WriteDataHeader(int entity, Int64 timeStamp) {
      fPosDataChunkHdr = file.BaseStream.Position;

      // build channel data index
      if (indexCount[entity] % indexInterval[entity] == 0) {
        // Only every indexInterval-th chunk is indexed, counted before the caller increments
        // indexCount. With interval 10, chunks 0 and 10 add (timeStamp, position) pairs and chunk
        // 5 adds none.
        index[entity].Add(timeStamp);
        index[entity].Add(fPosDataChunkHdr);
      }

      // The previous chunk of any entity, or the recording header for the first chunk, now gets
      // this chunk's offset in its FPosNext. The previous chunk of this entity, or its header
      // entry, gets it in FPosNextID.
      UpdateFilePointer(entity, fPosDataChunkHdr);

      WriteField(50, "Entity", entity.ToString());
      // FPosPrev is -1 for the first chunk of a recording, because WriteRecordingHdr resets
      // fPosPrevSegmentHdr.
      WriteField(50, "FPosPrev", fPosPrevSegmentHdr.ToString());
      fPosPrevSegmentHdr = fPosDataChunkHdr;
      WriteField(50, "FPosPrevID", fPosPrevChSegmentHdr[entity].ToString());
      // fPosPrevSegmentHdr already holds this chunk's position, so the entity's previous-chunk
      // pointer now refers to this chunk.
      fPosPrevChSegmentHdr[entity] = fPosPrevSegmentHdr;
      // These placeholders stay "-1" in the last chunk, because only a following chunk overwrites
      // them.
      hdrFPosNextSegmentHdr = file.BaseStream.Position;
      WriteField(50, "FPosNext", (-1).ToString());
      hdrFPosNextChSegmentHdr[entity] = file.BaseStream.Position;
      WriteField(50, "FPosNextID", (-1).ToString());
    }

    /// <summary>
    /// The overwrite works only because each placeholder was written as a 50-character field, the
    /// same width used here, so no neighbouring bytes shift.
    /// </summary>
    private void UpdateFilePointer(int entity, long newSegmentPosition) {
      // overwrite FPosNext and FPosNextID of the previous headers with the actual position
      file.BaseStream.Seek(hdrFPosNextSegmentHdr, SeekOrigin.Begin);
      WriteField(50, "FPosNext", newSegmentPosition.ToString());
      file.BaseStream.Seek(hdrFPosNextChSegmentHdr[entity], SeekOrigin.Begin);
      WriteField(50, "FPosNextID", newSegmentPosition.ToString());
      file.BaseStream.Seek(0, SeekOrigin.End);
    }

    // write a field in the format FIELDNAME=FIELDVALUE. Add padding ' ' to match the required length (size) of this chunk. If a value exceeds its available space it is clipped
    private void WriteField(int size, string name, string value) {
      string final;
      // An empty value gives just the name with no '=', as in the Mean and StdDev markers.
      if (value.Length == 0) {
        final = name;
      } else if (value.Length + name.Length + 3 >= size) {
        final = name + "=" + value.Substring(0, size - name.Length - 3);
      } else {
        final = name + "=" + value;
      }

      // Padding to a fixed width is what lets seek-and-overwrite patching replace a field exactly.
      string str = final.PadRight(size - eol.Length, ' ');
      str += eol;
      file.Write(str.ToCharArray());
    }

    /// <summary>
    /// Writes a FieldSize field holding the length of the value plus eol, then the raw value with
    /// no padding, so a reader knows how many characters to take.
    /// </summary>
    private void WriteField(string value) {
      string final = value + eol;
      WriteField(50, "FieldSize", final.Length.ToString());
      file.Write(final.ToCharArray());
    }

    /// <summary>
    /// Set by Open. Every method below writes through this one stream.
    /// </summary>
    private BinaryWriter file;
    /// <summary>
    /// Serialises the public write methods, because each one seeks back and then expects to return
    /// to the end.
    /// </summary>
    private readonly object writeLock = new object();

    /// <summary>
    /// Kept from WriteRecordingHdr so the data methods can map stream IDs to entities and add to
    /// EntitySizes.
    /// </summary>
    private RecordingHeader recordingHdr;

    // some members containing important file pointers. Necessary to reset the pointer after writing variable data
    private long hdrFPosFirstRecordingHdr = -1;
    /// <summary>
    /// Position of the last written FPosNext placeholder, either in the recording header or in the
    /// most recent chunk.
    /// </summary>
    private long hdrFPosNextSegmentHdr = -1;
    private long hdrFPosDuration = -1;
    private long fPosEntitySizes = -1;
    private long hdrFPosEntitySizes = -1;
    private long fPosNextRecordingHdr = -1;
    private long hdrFPosNextRecordingHdr = -1;
    private long fPosDataChunkHdr = -1;
    private long fPosPrevSegmentHdr = -1;
    /// <summary>
    /// Per entity, the position of the newest FPosNextID placeholder, which the next chunk of that
    /// entity fills in.
    /// </summary>
    private Dictionary<int, long> hdrFPosNextChSegmentHdr = new Dictionary<int, long>();
    private Dictionary<int, long> fPosPrevChSegmentHdr = new Dictionary<int, long>();
    private Dictionary<int, long> hdrFPosIndex = new Dictionary<int, long>();
    private Dictionary<int, long> fPosIndex = new Dictionary<int, long>();

    // e.g. Datastreaming (build Index each 10th chunk on a channel)
    private Dictionary<int, List<long>> index = new Dictionary<int, List<long>>();
    /// <summary>
    /// Per entity, the chunks written so far in this recording. It drives the choice of index
    /// entries and the Index field of averages.
    /// </summary>
    private Dictionary<int, int> indexCount = new Dictionary<int, int>();
    private Dictionary<int, int> indexInterval = new Dictionary<int, int>();

    /// <summary>
    /// Used only for the filter cut-off frequencies, so they are always written with '.' as the
    /// decimal separator.
    /// </summary>
    private readonly CultureInfo culture = new CultureInfo("en-US");

    /// <summary>
    /// Start at length 1 and are reallocated to the payload size on first use. The analog and frame
    /// writers share the first one.
    /// </summary>
    private byte[] writeDataByteBuffer = new byte[1];
    private byte[] writeSegmentByteBuffer = new byte[1];
    private byte[] writeEventByteBuffer = new byte[1];

  }
}
