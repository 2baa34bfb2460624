using Branelor.DataStream;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Branelor.RawDataFileIO
{
    public class Reader : DataIO, IRawDataReader
    {
        private readonly CultureInfo culture = new CultureInfo("en-US");
        private BinaryReader file;
        private int currentRecordingID = -1;
        private long fPosNextRecordingHdr = -1;
        private long fPosPrev = -1;
        private long fPosNext = -1;
        private readonly Dictionary<int, long> fPosPrevID = new Dictionary<int, long>();
        private Dictionary<int, long> fPosNextID = new Dictionary<int, long>();

        //Public interface
        public Reader()
        {
            FileHdr = null;
            RecordingHdr = new Dictionary<int, RecordingHeader>();
        }

        public FileHeader FileHdr { get; private set; }
        public Dictionary<int, RecordingHeader> RecordingHdr { get; private set; }

        public List<int> Recordings => new List<int>(RecordingHdr.Keys);

        public bool IsFileOpen { get; private set; }

        public void FileOpen(string fileName)
        {
            if (IsFileOpen)
                FileClose();

            if (File.Exists(fileName))
            {
                Reset();
                file = new BinaryReader(File.OpenRead(fileName));
                try
                {
                    // === File Header ===
                    FileHdr = ReadFileHdr();

                    // === Recording Header ===
                    fPosNextRecordingHdr = FileHdr.FPosFirstRecordingHdr;
                    while (fPosNextRecordingHdr != -1)
                    {
                        RecordingHeader hdr = ReadRecordingHdr(fPosNextRecordingHdr);
                        RecordingHdr.Add(hdr.RecordingID, hdr);
                        fPosNextRecordingHdr = hdr.FPosNextRecordingHdr;
                    }
                }
                catch
                {
                    FileClose();
                    throw;
                }
                IsFileOpen = true;
            }
            else
                throw new ExcFileIO("File: " + fileName + " does not exist.");
        }

        public void FileClose()
        {
            IsFileOpen = false;
            file.Close();
        }

        public InfoFile GetFileInfo(string fileName)
        {
            InfoFile info = new InfoFile("", -1);

            if (File.Exists(fileName))
            {
                // keep the file that is open for reading
                BinaryReader openFile = file;
                try
                {
                    using (file = new BinaryReader(File.OpenRead(fileName)))
                    {
                        // Read file info from file
                        string magic = ReadStringField("FileID", 50);
                        int fileVersion = ReadIntField("FileVersion", 50);

                        info = new InfoFile(magic.Replace(eol, "").TrimEnd(' ', '\r', '\n'), fileVersion);
                    }
                }
                finally
                {
                    file = openFile;
                }
            }

            return info;
        }

        public bool SetReaderPosition(int recording, Guid stream, int id)
        {
            bool ret = false;

            if (IsAccessible(recording, stream, id))
            {
                currentRecordingID = recording;
                int entity = RecordingHdr[currentRecordingID].EntityMap[stream][id];
                ret = SetReaderPosition(recording, entity);
            }

            return ret;
        }

        public bool SetReaderPosition(int recording, Guid stream)
        {
            bool ret = true;

            if (IsAccessible(recording, stream))
            {
                currentRecordingID = recording;
                foreach (int entity in new List<int>(RecordingHdr[recording].EntityMap[stream].Values))
                {
                    if (!SetReaderPosition(recording, entity))
                        ret = false;
                }
            }

            return ret;
        }

        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp)
        {
            bool ret = false;

            if (IsAccessible(recording, stream, id))
            {
                int entity = RecordingHdr[recording].EntityMap[stream][id];
                long tick = RecordingHdr[recording].GetTick(stream, id);
                int rawDataBytes = RecordingHdr[recording].GetRawDataBytes(stream, id);

                if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.FRAME)
                    ret = SetFrameReaderPosition(recording, entity, timeStamp, rawDataBytes);
                else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.TIMESTAMP)
                    ret = SetTimestampReaderPosition(recording, entity, timeStamp);
                else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.SEGMENT)
                {
                    InfoStreamSegment segmentStream = RecordingHdr[recording].SegmentStreams[stream];
                    InfoSegment segment = segmentStream.Entities.GetItem(id);
                    ret = SetSegmentReaderPosition(recording, segmentStream.DataSubType, segment.PreInterval * 1000, entity, timeStamp, tick, rawDataBytes, true, false);
                }
                else if (RecordingHdr[recording].GetStreamType(stream) == enStreamType.EVENT)
                    ret = SetEventReaderPosition(recording, entity, timeStamp);
                else
                    ret = SetReaderPosition(recording, entity, timeStamp, tick, rawDataBytes);
            }

            return ret;
        }

        public bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward)
        {
            bool ret = false;

            if (IsAccessible(recording, stream, id) && RecordingHdr[recording].GetStreamType(stream) == enStreamType.SEGMENT)
            {
                int entity = RecordingHdr[recording].EntityMap[stream][id];
                long tick = RecordingHdr[recording].GetTick(stream, id);
                int rawDataBytes = RecordingHdr[recording].GetRawDataBytes(stream, id);

                InfoStreamSegment segmentStream = RecordingHdr[recording].SegmentStreams[stream];
                InfoSegment segment = segmentStream.Entities.GetItem(id);
                ret = SetSegmentReaderPosition(recording, segmentStream.DataSubType, segment.PreInterval * 1000, entity, timeStamp, tick, rawDataBytes, forward, true);
            }

            return ret;
        }

        /*
        * For all channels of stream, including all events
        */
        public bool SetReaderPosition(int recording, Guid stream, long timeStamp)
        {
            if (!RecordingHdr.ContainsKey(recording))
                return false;

            List<int> ids = RecordingHdr[recording].GetIDs(stream);

            bool ret = true;
            foreach (int id in ids)
            {
                if (!SetReaderPosition(recording, stream, id, timeStamp))
                    ret = false;
            }

            return ret;
        }

        public bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp)
        {
            bool ret = true;
            foreach (int id in channelIDs)
            {
                if (!RecordingHdr.ContainsKey(recording) || !RecordingHdr[recording].ContainsEntity(stream, id))
                    ret = false;
                else
                {
                    if (!SetReaderPosition(recording, stream, id, timeStamp))
                        ret = false;
                }
            }

            return ret;
        }

        /*
         * Read data in a chunk (part of the whole data = entire measurement or segment, etc.)
         */
        public DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct
        {
            int entity = RecordingHdr[currentRecordingID].EntityMap[stream][id];
            DataChunk<T> chunk = null;
            if (fPosNextID[entity] != -1)
            {
                file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);
                if (entity == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entity] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entity] = ReadLongField(50);
                    long timeStamp = ReadLongField(50);
                    int dataBytes = ReadIntField(50);

                    byte[] rawData = ReadRawData(dataBytes);
                    T[] data = new T[dataBytes / typeSize];
                    Buffer.BlockCopy(rawData, 0, data, 0, dataBytes);

                    chunk = new DataChunk<T>(id, timeStamp, fPosNextID[entity] == -1, data);
                }
                else
                    throw new ExcFileIO(string.Format("Error while reading data from entity {0} (ID: {1})", entity, id));
            }

            return chunk;
        }

        public DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct
        {
            return ReadNextAnalog<T>(stream, id, typeSize);
        }

        public DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct
        {
            return ReadNextAnalog<T>(stream, id, typeSize);
        }

        public DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct
        {
            int entity = RecordingHdr[currentRecordingID].EntityMap[stream][averageID];
            DataAverage<T> average = null;
            if (fPosNextID[entity] != -1)
            {
                file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);
                if (entity == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entity] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entity] = ReadLongField(50);
                    long fromCheckSum = ReadLongField(50);
                    long from = ReadLongField(50);
                    long to = ReadLongField(50);

                    int samples = ReadIntField(50);
                    string averageUnit = ReadStringField(50);
                    int dataBytes = ReadIntField(50);
                    byte[] rawData = ReadRawData(dataBytes);
                    T[] data = new T[dataBytes / typeSize];
                    Buffer.BlockCopy(rawData, 0, data, 0, dataBytes);

                    string varianceUnit = ReadStringField(50);
                    dataBytes = ReadIntField(50);
                    rawData = ReadRawData(dataBytes);
                    T[] variance = new T[dataBytes / typeSize];
                    Buffer.BlockCopy(rawData, 0, variance, 0, dataBytes);

                    average = new DataAverage<T>(averageID, from, to, fPosNextID[entity] == -1, data, variance, samples);
                }
                else
                    throw new ExcFileIO(string.Format("Error while reading data from entity {0} (ID: {1})", entity, averageID));
            }

            return average;
        }

        public List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID,
            int typeSize, int numberOfAverages, bool forward) where T : struct
        {
            int entity = RecordingHdr[currentRecordingID].EntityMap[stream][averageID];
            List<DataAverage<T>> averages = new List<DataAverage<T>>();

            if (forward)
            {
                int cnt = 0;
                while (fPosNextID[entity] != -1 && cnt < numberOfAverages)
                {
                    file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);
                    if (entity == ReadIntField(50))
                    {
                        fPosPrev = ReadLongField(50);
                        fPosPrevID[entity] = ReadLongField(50);
                        fPosNext = ReadLongField(50);
                        fPosNextID[entity] = ReadLongField(50);
                        long fromCheckSum = ReadLongField(50);
                        long from = ReadLongField(50);
                        long to = ReadLongField(50);

                        int samples = ReadIntField(50);
                        string averageUnit = ReadStringField(50);
                        int dataBytes = ReadIntField(50);
                        byte[] rawData = ReadRawData(dataBytes);
                        T[] data = new T[dataBytes / typeSize];
                        Buffer.BlockCopy(rawData, 0, data, 0, dataBytes);

                        string varianceUnit = ReadStringField(50);
                        dataBytes = ReadIntField(50);
                        rawData = ReadRawData(dataBytes);
                        T[] variance = new T[dataBytes / typeSize];
                        Buffer.BlockCopy(rawData, 0, variance, 0, dataBytes);

                        DataAverage<T> average = new DataAverage<T>(averageID, from, to, fPosNextID[entity] == -1, data, variance, samples);
                        averages.Add(average);
                        cnt++;
                    }
                    else
                        throw new ExcFileIO(string.Format("Error while reading data from entity {0} (ID: {1})", entity, averageID));
                }
            }
            else
            {
                int cnt = 0;
                while (fPosPrevID[entity] != -1 && cnt < numberOfAverages)
                {
                    file.BaseStream.Seek(fPosPrevID[entity], SeekOrigin.Begin);
                    if (entity == ReadIntField(50))
                    {
                        fPosPrev = ReadLongField(50);
                        fPosPrevID[entity] = ReadLongField(50);
                        fPosNext = ReadLongField(50);
                        fPosNextID[entity] = ReadLongField(50);
                        long fromCheckSum = ReadLongField(50);
                        long from = ReadLongField(50);
                        long to = ReadLongField(50);
                        int samples = ReadIntField(50);
                        string averageUnit = ReadStringField(50);
                        int dataBytes = ReadIntField(50);
                        byte[] rawData = ReadRawData(dataBytes);
                        T[] data = new T[dataBytes / typeSize];
                        Buffer.BlockCopy(rawData, 0, data, 0, dataBytes);

                        string varianceUnit = ReadStringField(50);
                        dataBytes = ReadIntField(50);
                        rawData = ReadRawData(dataBytes);
                        T[] variance = new T[dataBytes / typeSize];
                        Buffer.BlockCopy(rawData, 0, variance, 0, dataBytes);

                        DataAverage<T> average = new DataAverage<T>(averageID, from, to, fPosNextID[entity] == -1, data, variance, samples);
                        averages.Add(average);
                        cnt++;
                    }
                    else
                        throw new ExcFileIO(string.Format("Error while reading data from entity {0} (ID: {1})", entity, averageID));
                }

                averages.Reverse();
            }

            return averages;
        }

        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct
        {
            DataSegment<T> segment;
            //DataSegment.Tag is an integer that denotes the tagtype as a unit, i.e. V or uV, etc.
            do
            {
                segment = ReadNextSegment<T>(stream, segmentID, typeSize);
            } while (segment != null && segment.Tag != unit);

            DataSegment<T> nextSegment;
            do
            {
                nextSegment = ReadNextSegment<T>(stream, segmentID, typeSize);
            } while (nextSegment != null && nextSegment.Tag != unit);

            if (nextSegment != null)
            {
                SetReaderPosition(currentRecordingID, stream, segmentID, nextSegment.TimeStamp);
                return segment;
            }
            else
                return segment != null
                    ? new DataSegment<T>(segment.SegmentID, segment.TimeStamp, true, segment.Segments, segment.Tag)
                    : new DataSegment<T>(-1, 0, true, null, -1);
        }

        public DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct
        {
            int entity = RecordingHdr[currentRecordingID].EntityMap[stream][segmentID];
            DataSegment<T> segment = null;
            if (fPosNextID[entity] != -1)
            {
                file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);
                if (entity == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entity] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entity] = ReadLongField(50);
                    long timeStamp = ReadLongField(50);

                    int dataBytes = ReadIntField(50);
                    int numberOfSegments = ReadIntField(50);
                    Dictionary<int, T[]> rawSegments = new Dictionary<int, T[]>();

                    for (int i = 0; i < numberOfSegments; i++)
                    {
                        int id = ReadIntField(50);
                        byte[] rawData = ReadRawData(dataBytes);
                        T[] data = new T[dataBytes / typeSize];
                        Buffer.BlockCopy(rawData, 0, data, 0, dataBytes);
                        rawSegments.Add(id, data);
                    }

                    int tag = FileHdr.FileVersion >= 15
                        ? ReadIntField(50)
                        : 0;

                    segment = new DataSegment<T>(segmentID, timeStamp, fPosNextID[entity] == -1, rawSegments, tag);
                }
                else
                    throw new ExcFileIO(string.Format("Error while reading data from entity {0} (ID: {1})", entity, segmentID));
            }

            return segment;
        }

        public List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID,
            int typeSize, int numberOfSegments, bool forward) where T : struct
        {
            int entity = RecordingHdr[currentRecordingID].EntityMap[stream][segmentID];
            List<DataSegment<T>> segments = new List<DataSegment<T>>();

            if (forward)
            {
                int cnt = 0;
                while (fPosNextID[entity] != -1 && cnt < numberOfSegments)
                {
                    file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);
                    if (entity == ReadIntField(50))
                    {
                        fPosPrev = ReadLongField(50);
                        fPosPrevID[entity] = ReadLongField(50);
                        fPosNext = ReadLongField(50);
                        fPosNextID[entity] = ReadLongField(50);
                        long timeStamp = ReadLongField(50);

                        int dataBytes = ReadIntField(50);
                        int noSegments = ReadIntField(50);
                        Dictionary<int, T[]> rawSegments = new Dictionary<int, T[]>();

                        for (int i = 0; i < noSegments; i++)
                        {
                            int id = ReadIntField(50);
                            byte[] rawData = ReadRawData(dataBytes);
                            T[] data = new T[dataBytes / typeSize];
                            Buffer.BlockCopy(rawData, 0, data, 0, dataBytes);
                            rawSegments.Add(id, data);
                        }

                        int tag = FileHdr.FileVersion >= 15
                            ? ReadIntField(50)
                            : 0;

                        segments.Add(new DataSegment<T>(segmentID, timeStamp, fPosNextID[entity] == -1, rawSegments, tag));
                        cnt++;
                    }
                    else
                        throw new ExcFileIO(string.Format("Error while reading data from entity {0} (ID: {1})", entity, segmentID));
                }
            }
            else
            {
                int cnt = 0;
                while (fPosPrevID[entity] != -1 && cnt < numberOfSegments)
                {
                    file.BaseStream.Seek(fPosPrevID[entity], SeekOrigin.Begin);
                    if (entity == ReadIntField(50))
                    {
                        fPosPrev = ReadLongField(50);
                        fPosPrevID[entity] = ReadLongField(50);
                        fPosNext = ReadLongField(50);
                        fPosNextID[entity] = ReadLongField(50);
                        long timeStamp = ReadLongField(50);

                        int dataBytes = ReadIntField(50);
                        int noSegments = ReadIntField(50);
                        Dictionary<int, T[]> rawSegments = new Dictionary<int, T[]>();

                        for (int i = 0; i < noSegments; i++)
                        {
                            int id = ReadIntField(50);
                            byte[] rawData = ReadRawData(dataBytes);
                            T[] data = new T[dataBytes / typeSize];
                            Buffer.BlockCopy(rawData, 0, data, 0, dataBytes);
                            rawSegments.Add(id, data);
                        }

                        int tag = FileHdr.FileVersion >= 15
                            ? ReadIntField(50)
                            : 0;

                        segments.Add(new DataSegment<T>(segmentID, timeStamp, fPosNextID[entity] == -1, rawSegments, tag));
                        cnt++;
                    }
                    else
                        throw new ExcFileIO(string.Format("Error while reading data from entity {0} (ID: {1})", entity, segmentID));
                }

                segments.Reverse();
            }

            return segments;
        }

        public DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct
        {
            int entity = RecordingHdr[currentRecordingID].EntityMap[stream][eventID];
            DataEvent<T> events = null;
            if (fPosNextID[entity] != -1)
            {
                file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);
                if (entity == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entity] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entity] = ReadLongField(50);
                    long timeStamp = ReadLongField(50);
                    long channelMask = ReadLongField(50);
                    int dataBytes = ReadIntField(50);
                    byte[] rawData = ReadRawData(dataBytes);
                    T[] data = new T[dataBytes / typeSize];
                    Buffer.BlockCopy(rawData, 0, data, 0, dataBytes);

                    events = new DataEvent<T>(eventID, timeStamp, channelMask, fPosNextID[entity] == -1, data);
                }
                else
                    throw new ExcFileIO(string.Format("Error while reading data from entity {0} (ID: {1})", entity, eventID));
            }

            return events;
        }

        public DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID)
        {
            int entity = RecordingHdr[currentRecordingID].EntityMap[stream][timeStampID];
            DataTimeStamp timeStamps = null;

            if (fPosNextID[entity] != -1)
            {
                file.BaseStream.Seek(fPosNextID[entity], SeekOrigin.Begin);
                if (entity == ReadIntField(50))
                {
                    fPosPrev = ReadLongField(50);
                    fPosPrevID[entity] = ReadLongField(50);
                    fPosNext = ReadLongField(50);
                    fPosNextID[entity] = ReadLongField(50);
                    long timeStamp = ReadLongField(50);
                    long samplingFrequency = ReadLongField(50);
                    if (FileHdr.FileVersion >= 17)
                    {
                        var timestampCount = CheckCount(ReadIntField(50), 12);
                        var timestamps = new TimeStamp[timestampCount];
                        for (int i = 0; i < timestampCount; i++)
                        {
                            var value = file.ReadInt64();
                            var segmentIndex = file.ReadInt32();
                            timestamps[i] = new TimeStamp(value, segmentIndex);
                        }
                        timeStamps = new DataTimeStamp(timeStampID, timeStamp, samplingFrequency, fPosNextID[entity] == -1, timestamps);
                    }
                    else if (FileHdr.FileVersion >= 15)
                    {
                        var timestampCount = CheckCount(ReadIntField(50), 12);
                        TimeStamp[] timestamps = new TimeStamp[timestampCount];
                        for (int i = 0; i < timestampCount; i++)
                        {
                            var value = file.ReadInt64();
                            // the stored segment index is skipped for these file versions
                            file.ReadInt32();
                            timestamps[i] = new TimeStamp(value, 0);
                        }
                        timeStamps = new DataTimeStamp(timeStampID, timeStamp, samplingFrequency, fPosNextID[entity] == -1, timestamps);
                    }
                    else
                    {
                        int dataBytes = ReadIntField(50);
                        byte[] rawData = ReadRawData(dataBytes);
                        long[] data = new long[dataBytes / 8];
                        Buffer.BlockCopy(rawData, 0, data, 0, dataBytes);
                        TimeStamp[] timestamps = new TimeStamp[dataBytes / 8];
                        for (int i = 0; i < dataBytes / 8; ++i)
                        {
                            timestamps[i] = new TimeStamp(data[i], 0);
                        }

                        timeStamps = new DataTimeStamp(timeStampID, timeStamp, samplingFrequency, fPosNextID[entity] == -1, timestamps);
                    }
                }
                else
                    throw new ExcFileIO(string.Format("Error while reading data from entity {0} (ID: {1})", entity, timeStampID));
            }

            return timeStamps;
        }

        #region direct read access

        /// <summary>
        /// Returns all events of a recording from one event channel. If
        /// no events exist, returns an empty List
        /// </summary>
        /// <param name="recording"> The recording id</param>
        /// <param name="stream"> The stream id</param>
        /// <param name="eventID"> The event channel </param>
        /// <returns></returns>
        /// <exception cref="ExcFileIO"> </exception>
        public List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct
        {
            List<DataEvent<T>> events = new List<DataEvent<T>>();

            if (!RecordingHdr.ContainsKey(recording) || !IsAccessible(recording, stream, eventID, 0, RecordingHdr[recording].Duration))
                return events;

            if (!RecordingHdr[recording].EventStreams.ContainsKey(stream))
                return events;

            int rawDataBytes = RecordingHdr[recording].EventStreams[stream].Entities.GetItem(eventID).RawDataBytes;
            SetReaderPosition(recording, stream, eventID);

            DataEvent<T> evt;
            do
            {
                evt = ReadNextEvent<T>(stream, eventID, rawDataBytes);
                if (evt == null)
                    break;
                events.Add(evt);
            } while (!evt.Last);

            return events;
        }

       
        /// <summary>
        /// Returns all timestamps specified by its id that came up in the whole recording. If no timeStamps exist, returns an empty List
        /// </summary>
        /// <param name="recording"> The recording id</param>
        /// <param name="stream"> the stream id</param>
        /// <param name="timeStampID"> The timestamp channel id</param>
        /// <returns></returns>
        /// <exception cref="ExcFileIO"> </exception>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID)
        {
            List<TimeStamp> timestamps = new List<TimeStamp>();
            if (!IsAccessible(recording, stream, timeStampID))
                return timestamps.ToArray();

            if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
                return timestamps.ToArray();

            SetReaderPosition(recording, stream, timeStampID);

            DataTimeStamp timeStamp;
            do
            {
                timeStamp = ReadNextTimeStamp(stream, timeStampID);
                if (timeStamp == null)
                    break;
                timestamps.AddRange(timeStamp.TimeStamps);
            } while (!timeStamp.Last);

            return timestamps.ToArray();
        }

        /// <summary>
        /// Returns an array of all timestamps of one timestamp channel that occured in a given timeframe. If no timestamps exist in this time frame,
        /// returns an empty array
        /// </summary>
        /// <param name="recording"> The recording id</param>
        /// <param name="stream"> The stream id</param>
        /// <param name="timeStampID"> The id of the timestamp channel</param>
        /// <param name="from"> The start of the time window</param>
        /// <param name="to"> The end of the time window</param>
        /// <returns></returns>
        /// <exception cref="ExcFileIO"> </exception>
        public TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to)
        {
            List<TimeStamp> timestamps = new List<TimeStamp>();
            if (!IsAccessibleToTheEndOfRecording(recording, stream, timeStampID, from, to))
                return timestamps.ToArray();

            if (!RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
                return timestamps.ToArray();

            if (SetReaderPosition(recording, stream, timeStampID, from))
            {
                DataTimeStamp timeStamp = null;
                do
                {
                    timeStamp = ReadNextTimeStamp(stream, timeStampID);
                    if (timeStamp == null)
                        break;
                    if (timeStamp.To >= to)
                    {
                        timestamps.AddRange(timeStamp.TimeStamps.Where(i => i.Timestamp >= from && i.Timestamp < to));
                        break;
                    }

                    timestamps.AddRange(timeStamp.TimeStamps.Where(i => i.Timestamp >= from));
                } while (!timeStamp.Last);
            }

            return timestamps.ToArray();
        }


        public DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long dispatchTo,
            bool stopAtDispatchTo)
        {
            if (!RecordingHdr.ContainsKey(recording) || !RecordingHdr[recording].TimeStampStreams.ContainsKey(stream))
                return null;

            DataTimeStamp timeStampData = null;
            var timeStamps = new List<TimeStamp>();
            var actualTo = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;
            if (SetReaderPosition(recording, stream, timeStampID, from))
            {
                do
                {
                    timeStampData = ReadNextTimeStamp(stream, timeStampID);
                    if (timeStampData == null)
                        break;
                    if (timeStampData.To >= actualTo)
                    {
                        timeStamps.AddRange(timeStampData.TimeStamps.Where(i => i.Timestamp >= from && i.Timestamp < actualTo));
                        break;
                    }

                    timeStamps.AddRange(timeStampData.TimeStamps.Where(i => i.Timestamp >= from));
                } while (!timeStampData.Last);
            }

            DataTimeStamp timeStamp;
            if (timeStampData == null)
            {
                if (timeStamps.Count > 0)
                {
                    timeStamp = new DataTimeStamp(timeStampID, from, RecordingHdr[recording].Duration, true, timeStamps.ToArray());
                }
                else
                    return null;
            }
            else
            {
                bool last;
                if (stopAtDispatchTo && dispatchTo <= to)
                {
                    timeStampData.SetLast();
                    last = true;
                }
                else
                    last = timeStamps.Any() && timeStamps.Last() == timeStampData.TimeStamps.Last() && timeStampData.Last;
                timeStamp = new DataTimeStamp(timeStampID, from, last ? RecordingHdr[recording].Duration : actualTo,
                    last, timeStamps.ToArray());
            }
            return timeStamp;
        }

        /// <summary>
        /// Returns a dictionary containing Lists of events with event IDs as keys for an event channel of a recording. 
        /// Events are returned from the start to the endpoint which is defined as the minimum of to and recording duration. If no event exists in 
        /// this time frame, returns null
        /// </summary>
        /// <param name="recording"> The recording id</param>
        /// <param name="guid"> The stream id</param>
        /// <param name="eventIDs"> The ids of event channels where the events occur.</param>
        /// <param name="from"> In the recording</param>
        /// <param name="to"></param>
        /// <returns></returns>
        /// <exception cref="ExcFileIO"> </exception>
        public Dictionary<int, List<DataEvent<int>>> GetAllDataEvents(int recording, Guid guid, List<int> eventIDs, long from, long to, long dispatchTo, bool stopAtDispatchTo)
        {
            Dictionary<int, List<DataEvent<int>>> allEvents = new Dictionary<int, List<DataEvent<int>>>();

            foreach (var eventID in eventIDs)
            {
                allEvents.Add(eventID, GetDataEvents(recording, guid, eventID, from, to, dispatchTo, stopAtDispatchTo));
            }

            return allEvents;
        }

        /// <summary>
        /// Returns a List of DataEvents that occured in the timeframe. If the stream holds no events or the reader
        /// can not be positioned, we return null.
        /// </summary>
        /// <param name="recording"> The recording handle</param>
        /// <param name="stream">  The stream guid</param>
        /// <param name="eventID">  The id of event channel where the events occur.</param>
        /// <param name="from"> The beginning of the timeframe</param>
        /// <param name="to">  The ending of the timeframe</param>
        /// <returns></returns>
        /// <exception cref="ExcFileIO"> </exception>
        public List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long dispatchTo, bool stopAtDispatchTo
            )
        {
            if (!RecordingHdr.ContainsKey(recording) || !RecordingHdr[recording].EventStreams.ContainsKey(stream))
                return null;

            //setting up the exit conditions
            long actualTo = stopAtDispatchTo ? Math.Min(to, dispatchTo) : to;

            List<DataEvent<int>> dataEvents = null;

            if (SetReaderPosition(recording, stream, eventID, from))
            {
                dataEvents = new List<DataEvent<int>>();

                DataEvent<int> evt;
                do
                {
                    evt = ReadNextEvent<int>(stream, eventID, sizeof(int));
                    if (evt == null || evt.TimeStamp >= actualTo) break;

                    dataEvents.Add(evt);
                } while (!evt.Last);
            }

            // we add a last flag if we stopped at the beginning of a init 
            if (stopAtDispatchTo && dataEvents != null && dataEvents.Count > 0 && dispatchTo <= to)
            {
                dataEvents.Last().SetLast();
            }
            return dataEvents;
        }

        public (bool result, List<DataSegment<int>> dataSegments) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            segmentWithTimestampLargerThanToExits = false;
            var stoppedAtDispatchTimeOut = false;

            if (!RecordingHdr.ContainsKey(recording) || !RecordingHdr[recording].SegmentStreams.ContainsKey(stream))
                return (true, null);

            var dataSegments = new List<DataSegment<int>>();

            if (SetReaderPosition(recording, stream, segmentID, from))
            {
                DataSegment<int> dataSegment;
                do
                {
                    dataSegment = ReadNextSegment<int>(stream, segmentID, sizeof(int));
                    if (dataSegment == null) break;

                    if (dataSegment.TimeStamp >= to)
                    {
                        segmentWithTimestampLargerThanToExits = true;
                        break;
                    }

                    if (stopAtDispatchTo)
                    {
                        if (dataSegment.TimeStamp >= dispatchTo) break;
                        dataSegments.Add(dataSegment);
                    }
                    else
                    {
                        dataSegments.Add(dataSegment);
                    }
                } while (!dataSegment.Last);
            }

            if (stopAtDispatchTo && dispatchTo <= to)
            {
                stoppedAtDispatchTimeOut = true;
                if (dataSegments.Count > 0)
                    dataSegments.Last().SetLast();
            }

            return (stoppedAtDispatchTimeOut, dataSegments.Count > 0 ? dataSegments : null);
        }

        public (bool result, List<DataAverage<int>> dataAverage) GetDataAverage(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits)
        {
            segmentWithTimestampLargerThanToExits = false;
            var stoppedAtDispatchTimeOut = false;

            if (!RecordingHdr.ContainsKey(recording) || !RecordingHdr[recording].SegmentStreams.ContainsKey(stream))
                return (true, null);

            var dataAverages = new List<DataAverage<int>>();

            if (SetReaderPosition(recording, stream, segmentID, from))
            {
                InfoSegment segment = RecordingHdr[recording].SegmentStreams[stream].Entities.GetItem(segmentID);
                var pre = segment.PreInterval * 1000;
                DataAverage<int> dataAverage;
                do
                {
                    dataAverage = ReadNextAverage<int>(stream, segmentID, sizeof(int));
                    if (dataAverage == null) break;

                    if (dataAverage.From + pre >= to)
                    {
                        segmentWithTimestampLargerThanToExits = true;
                        break;
                    }

                    if (stopAtDispatchTo)
                    {
                        if (dataAverage.From + pre >= dispatchTo) break;
                        dataAverages.Add(dataAverage);
                    }
                    else
                    {
                        dataAverages.Add(dataAverage);
                    }
                } while (!dataAverage.Last);
            }

            if (stopAtDispatchTo && dispatchTo <= to)
            {
                stoppedAtDispatchTimeOut = true;
                if (dataAverages.Count > 0)
                    dataAverages.Last().SetLast();
            }

            return (stoppedAtDispatchTimeOut, dataAverages.Count > 0 ? dataAverages : null);
        }

        /// <summary>
        /// Returns data from all  analog channels specified by a list of channel ids. Returns an empty dictionary if one of the channels ids
        /// in the List is not a channel in the stream.
        /// </summary>
        /// <param name="recording"> The recording id we get the id from</param>
        /// <param name="stream"> The stream id of all the analog channels we retrieve data from</param>
        /// <param name="channelIDs"> The channels specified by an enumerable of their id</param>
        /// <param name="from"> The beginning in the recording </param>
        /// <param name="to"> The end in the recording</param>
        /// <returns></returns>
        /// <exception cref="ExcFileIO"> </exception>
        public Dictionary<int, Dictionary<long, T[]>> GetChannelData<T>(int recording, Guid stream, IEnumerable<int> channelIDs, long from, long to) where T : struct
        {
            //setting up the dictionaries
            Dictionary<int, Dictionary<long, T[]>> allData = new Dictionary<int, Dictionary<long, T[]>>();
            var set = channelIDs as int[] ?? channelIDs.ToArray();
            //error check
            if (set.Any(ch => !IsAccessibleToTheEndOfRecording(recording, stream, ch, from, to)))
            {
                return allData;
            }

            if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
                return allData;

            Dictionary<int, List<T>> datalist = new Dictionary<int, List<T>>();
            Dictionary<int, InfoChannel> channelInfo = new Dictionary<int, InfoChannel>();

            Dictionary<int, int> fromIndex = new Dictionary<int, int>();
            Dictionary<int, int> toIndex = new Dictionary<int, int>();

            Dictionary<int, long> fromTimeStamp = new Dictionary<int, long>();
            Dictionary<int, long> toTimeStamp = new Dictionary<int, long>();
            Dictionary<int, long> prevToTimeStamp = new Dictionary<int, long>();
            Dictionary<int, long> subchunkStartTimestamp = new Dictionary<int, long>();
            Dictionary<int, DataChunk<T>> data = new Dictionary<int, DataChunk<T>>();
            var finished = new HashSet<int>();
            var nothingToRead = new HashSet<int>();
            var activeChannels = new HashSet<int>();
            //setup initial values for all data structures
            foreach (int ch in set)
            {
                allData[ch] = new Dictionary<long, T[]>(); //where the results will be stored in
                datalist[ch] = new List<T>();
                //the following dictionaries are just local operating variables.
                channelInfo[ch] = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(ch);
                fromIndex[ch] = 0;
                toIndex[ch] = 0;
                fromTimeStamp[ch] = 0;
                toTimeStamp[ch] = 0;
                prevToTimeStamp[ch] = 0;
                subchunkStartTimestamp[ch] = 0;
                data[ch] = null;
            }

            foreach (int ch in set)
                activeChannels.Add(ch);

            // read chunks until every channel holds the chunk that reaches past from
            SetReaderPosition(recording, stream, from);
            do
            {
                foreach (int ch in activeChannels)
                {
                    InfoChannel info = channelInfo[ch];
                    data[ch] = ReadNextAnalog<T>(stream, ch, info.RawDataBytes);
                    if (data[ch] is null)
                    {
                        nothingToRead.Add(ch);
                        finished.Add(ch);
                    }
                    else
                    {
                        fromTimeStamp[ch] = data[ch].TimeStamp;
                        toTimeStamp[ch] = data[ch].TimeStamp + (data[ch].Data.Length * info.Tick);
                        subchunkStartTimestamp[ch] = fromTimeStamp[ch];
                        if (from < toTimeStamp[ch])
                            finished.Add(ch);
                    }
                }

                if (finished.Count > 0)
                {
                    activeChannels.ExceptWith(finished);
                    finished.Clear();
                }
            } while (activeChannels.Count > 0);

            foreach (int ch in set)
                activeChannels.Add(ch);
            activeChannels.ExceptWith(nothingToRead);

            // collect the samples between from and to
            do
            {
                foreach (int ch in activeChannels)
                {
                    InfoChannel info = channelInfo[ch];
                    if (from > fromTimeStamp[ch] && from < toTimeStamp[ch])
                    {
                        fromIndex[ch] = (int)((from - fromTimeStamp[ch]) / info.Tick);
                        subchunkStartTimestamp[ch] = fromTimeStamp[ch] + (fromIndex[ch] * info.Tick);
                    }
                    else
                    {
                        fromIndex[ch] = 0;
                    }

                    if (to <= fromTimeStamp[ch])
                    {
                        finished.Add(ch);
                        continue;
                    }

                    if (to > fromTimeStamp[ch] && to < toTimeStamp[ch])
                    {
                        toIndex[ch] = (int)((to - data[ch].TimeStamp) / info.Tick);
                    }
                    else
                    {
                        toIndex[ch] = data[ch].Data.Length;
                    }

                    for (var k = fromIndex[ch]; k < toIndex[ch]; k++)
                    {
                        datalist[ch].Add(data[ch].Data[k]);
                    }

                    if (data[ch].Last)
                    {
                        allData[ch].Add(subchunkStartTimestamp[ch], datalist[ch].ToArray());
                        datalist[ch].Clear();
                        finished.Add(ch);
                        continue;
                    }

                    prevToTimeStamp[ch] = toTimeStamp[ch];
                    data[ch] = ReadNextAnalog<T>(stream, ch, info.RawDataBytes);
                    if (data[ch] is null)
                    {
                        allData[ch].Add(subchunkStartTimestamp[ch], datalist[ch].ToArray());
                        datalist[ch].Clear();
                        finished.Add(ch);
                        continue;
                    }

                    fromTimeStamp[ch] = data[ch].TimeStamp;
                    toTimeStamp[ch] = data[ch].TimeStamp + (data[ch].Data.Length * info.Tick);
                    if (to <= fromTimeStamp[ch])
                    {
                        allData[ch].Add(subchunkStartTimestamp[ch], datalist[ch].ToArray());
                        datalist[ch].Clear();
                        finished.Add(ch);
                    }
                    else if (prevToTimeStamp[ch] < fromTimeStamp[ch])
                    {
                        if (allData[ch].ContainsKey(subchunkStartTimestamp[ch]))
                        {
                            T[] dt = allData[ch][subchunkStartTimestamp[ch]].Concat(datalist[ch].ToArray()).ToArray();
                            allData[ch][subchunkStartTimestamp[ch]] = dt;
                            finished.Add(ch);
                            datalist[ch].Clear();
                        }
                        else
                        {
                            allData[ch].Add(subchunkStartTimestamp[ch], datalist[ch].ToArray());
                            datalist[ch].Clear();
                            subchunkStartTimestamp[ch] = fromTimeStamp[ch];
                        }
                    }
                    else if (prevToTimeStamp[ch] > fromTimeStamp[ch])
                    {
                        Trace.TraceError("Timestamps of channel {0} not in order: prev to: {1}, current from: {2}",
                                            ch,
                                            prevToTimeStamp[ch],
                                            fromTimeStamp[ch]);
                    }
                }

                if (finished.Count > 0)
                {
                    activeChannels.ExceptWith(finished);
                    finished.Clear();
                }
            } while (activeChannels.Count > 0);

            return allData;
        }

        /// <summary>
        /// Returns data from an analog channel channelID. If the channel id is not in this stream, we print an error and return an empty dictionary.
        /// during the analog sampling. 
        /// </summary>
        /// <param name="recording"></param>
        /// <param name="stream"></param>
        /// <param name="channelID"></param>
        /// <param name="from"></param>
        /// <param name="to"></param>
        /// <returns></returns>
        /// <exception cref="ExcFileIO"> </exception>
        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct
        {
            Dictionary<long, T[]> returnValue = new Dictionary<long, T[]>();
            if (!IsAccessibleToTheEndOfRecording(recording, stream, channelID, from, to))
            {
                return returnValue;
            }

            if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
                return returnValue;

            List<T> dataList = new List<T>();
            InfoChannel channelInfo = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);

            //first we get the initial data onto the stack,
            long fromTimeStamp, toTimeStamp;
            long prevToTimeStamp = 0;
            long subchunkStartTimestamp = 0;
            DataChunk<T> data = null;

            if (!SetReaderPosition(recording, stream, channelID, from))
                return returnValue;

            do
            {
                data = ReadNextAnalog<T>(stream, channelID, channelInfo.RawDataBytes);
                if (data == null)
                    return returnValue;
                fromTimeStamp = data.TimeStamp;
                toTimeStamp = data.TimeStamp + (data.Data.Length * channelInfo.Tick);
                subchunkStartTimestamp   = fromTimeStamp;
            } while (from > toTimeStamp);

            while (true)
            {
                int fromIndex;
                if (from > fromTimeStamp && from < toTimeStamp)
                {
                    fromIndex = (int)((from - fromTimeStamp) / channelInfo.Tick);
                    subchunkStartTimestamp = fromTimeStamp + (fromIndex * channelInfo.Tick);
                }
                else
                {
                    fromIndex = 0;
                }

                if (to <= fromTimeStamp)
                {
                    break;
                }

                int toIndex;
                if (to > fromTimeStamp && to < toTimeStamp)
                {
                    toIndex = (int)((to - data.TimeStamp) / channelInfo.Tick);
                }
                else
                {
                    toIndex = data.Data.Length;
                }

                for (int i = fromIndex; i < toIndex; i++)
                {
                    dataList.Add(data.Data[i]);
                }


                if (data.Last) //the last chunk has values in it
                {
                    returnValue.Add(subchunkStartTimestamp, dataList.ToArray());
                    break;
                }

                prevToTimeStamp = toTimeStamp;

                data = ReadNextAnalog<T>(stream, channelID, channelInfo.RawDataBytes);
                if (data == null)
                {
                    returnValue.Add(subchunkStartTimestamp, dataList.ToArray());
                    break;
                }

                fromTimeStamp = data.TimeStamp;
                toTimeStamp = data.TimeStamp + (data.Data.Length * channelInfo.Tick);
                if (to <= fromTimeStamp)
                {
                    returnValue.Add(subchunkStartTimestamp, dataList.ToArray());
                    break;
                }

                if (prevToTimeStamp != fromTimeStamp)
                {
                    returnValue.Add(subchunkStartTimestamp, dataList.ToArray());
                    dataList = new List<T>();
                    subchunkStartTimestamp = fromTimeStamp;
                }
            }

            return returnValue;
        }

        public Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct
        {
            Dictionary<long, T[]> returnValue = new Dictionary<long, T[]>();
            if (!IsAccessible(recording, stream, channelID))
            {
                return returnValue;
            }

            if (!RecordingHdr[recording].AnalogStreams.ContainsKey(stream))
                return returnValue;

            List<T> dataList = new List<T>();
            InfoChannel channelInfo = RecordingHdr[recording].AnalogStreams[stream].Entities.GetItem(channelID);

            //first we get the initial data onto the stack,
            long fromTimeStamp, toTimeStamp;
            long prevToTimeStamp = 0;
            DataChunk<T> data = null;
            long subchunkStartTimestamp = 0;

            if (!SetReaderPosition(recording, stream, channelID))
                return returnValue;

            data = ReadNextAnalog<T>(stream, channelID, channelInfo.RawDataBytes);
            if (data == null)
                return returnValue;

            fromTimeStamp = data.TimeStamp;
            toTimeStamp = data.TimeStamp + (data.Data.Length * channelInfo.Tick);

            subchunkStartTimestamp = fromTimeStamp;

            while (true)
            {
                dataList.AddRange(data.Data);

                if (data.Last) //the last chunk has values in it
                {
                    returnValue.Add(subchunkStartTimestamp, dataList.ToArray());
                    break;
                }

                prevToTimeStamp = toTimeStamp;

                data = ReadNextAnalog<T>(stream, channelID, channelInfo.RawDataBytes);
                if (data == null)
                {
                    returnValue.Add(subchunkStartTimestamp, dataList.ToArray());
                    break;
                }

                fromTimeStamp = data.TimeStamp;
                toTimeStamp = data.TimeStamp + (data.Data.Length * channelInfo.Tick);

                if (prevToTimeStamp != fromTimeStamp)
                {
                    returnValue.Add(subchunkStartTimestamp, dataList.ToArray());
                    dataList.Clear();
                    subchunkStartTimestamp = fromTimeStamp;
                }
            }

            return returnValue;
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct
        {
            return GetFrameData<T>(recording, stream, frameID, 0, RecordingHdr[recording].Duration);
        }

        public RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct
        {
            Dictionary<int, DataChunk<T>> data = new Dictionary<int, DataChunk<T>>();
            RawDataPacket<T> returnValue = new RawDataPacket<T>(0, 0, data);
            if (!IsAccessible(recording, stream, frameID, from, to))
            {
                return returnValue;
            }
            if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream))
            {
                return returnValue;
            }

            InfoFrame frameInfo = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);
            long samples = (to - from) / frameInfo.Tick;
            DataChunk<T> chunk = new DataChunk<T>();
            if (SetReaderPosition(recording, stream, frameID, from))
            {
                for (int i = 0; i < samples; i++)
                {
                    DataChunk<T> next = ReadNextAnalog<T>(stream, frameID, frameInfo.RawDataBytes);
                    if (next == null)
                        break;
                    chunk = next;
                    data.Add(i, chunk);
                }

                returnValue = new RawDataPacket<T>(from, chunk.TimeStamp, data);
            }
            return returnValue;
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct
        {
            return GetFrameChannelData<T>(recording, stream, frameID, frameChannelIndex, 0, RecordingHdr[recording].Duration);
        }

        public Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct
        {
            Dictionary<long, T[]> returnValue = new Dictionary<long, T[]>();
            if (!IsAccessible(recording, stream, frameID, from, to))
            {
                return returnValue;
            }
            if (!RecordingHdr[recording].FrameStreams.ContainsKey(stream))
            {
                return returnValue;
            }

            List<T> dataList = new List<T>();
            InfoFrame frameInfo = RecordingHdr[recording].FrameStreams[stream].Entities.GetItem(frameID);
            if (!SetReaderPosition(recording, stream, frameID, from))
                return returnValue;
            DataChunk<T> data = ReadNextAnalog<T>(stream, frameID, frameInfo.RawDataBytes);
            if (data == null)
                return returnValue;
            long subchunkStartTimestamp = data.TimeStamp;

            do
            {
                dataList.Add(data.Data[frameChannelIndex]);
                long prevToTimeStamp = data.TimeStamp + frameInfo.Tick;

                data = ReadNextAnalog<T>(stream, frameID, frameInfo.RawDataBytes);
                if (data == null)
                {
                    returnValue.Add(subchunkStartTimestamp, dataList.ToArray());
                    break;
                }

                if (prevToTimeStamp != data.TimeStamp || data.TimeStamp >= to) //data.TimeStamp should be the beginning of the next packet.
                {
                    returnValue.Add(subchunkStartTimestamp, dataList.ToArray());
                    dataList = new List<T>();
                    subchunkStartTimestamp = data.TimeStamp;
                }
            } while (data.TimeStamp < to);
            return returnValue;
        }
        #endregion

        //Private methods 

        private bool IsAccessible(int recording, Guid stream)
        {
            if (!IsFileOpen)
                return false;
            if (!RecordingHdr.ContainsKey(recording))
                return false;
            if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                return false;

            return true;
        }

        private bool IsAccessible(int recording, Guid stream, int id)
        {
            if (!IsFileOpen)
                return false;
            if (!RecordingHdr.ContainsKey(recording))
                return false;
            if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                return false;
            if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
                return false;
            return true;
        }

        private bool IsAccessible(int recording, Guid stream, int id, long from, long to)
        {
            if (!IsFileOpen)
                return false;
            if (!RecordingHdr.ContainsKey(recording))
                return false;
            if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
                return false;
            if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
                return false;
            if (from < 0)
                return false;
            if (from > to)
                return false;
            if (RecordingHdr[recording].Duration < to)
                return false;
            return true;
        }

        private bool IsAccessibleToTheEndOfRecording(int recording, Guid stream, int id, long from, long to)
        {
            if (!IsFileOpen)
            {
                #if DEBUG
                    Trace.TraceWarning("Data is not accessible: File not open");
                #endif
                return false;
            }
            if (!RecordingHdr.ContainsKey(recording))
            {
                #if DEBUG
                Trace.TraceWarning("Recording: " + recording + " does not exist");
                #endif
                return false;
            }
            if (!RecordingHdr[recording].EntityMap.ContainsKey(stream))
            {
                #if DEBUG
                Trace.TraceWarning("Stream: " + stream + " does not exist in recording: " + recording);
                #endif
                return false;
            }
            if (!RecordingHdr[recording].EntityMap[stream].ContainsKey(id))
            {
                #if DEBUG
                Trace.TraceWarning("Channel id: " + id + " does not exist in recording: " + recording
                    + " in stream: " + stream);
                #endif
                return false;
            }

            if (from < 0)
            {
                #if DEBUG
                Trace.TraceWarning("Beginning of read is earlier than start of recording");
                #endif
                return false;
            }

            if (from > to)
            {
                #if DEBUG
                Trace.TraceWarning("To: " + to + " comes earlier than from: " + from);
                #endif
                return false;
            }

            if (RecordingHdr[recording].Duration <= from)
            {
                #if DEBUG
                Trace.TraceWarning("From comes after end of the file");
                #endif
                return false;
            }

            return true;
        }

        private void Reset()
        {
            fPosNextRecordingHdr = -1;
            fPosPrev = -1;
            fPosNext = -1;
            fPosPrevID.Clear();
            fPosNextID.Clear();

            FileHdr = null;
            RecordingHdr.Clear();
        }

        private bool SetReaderPosition(int recording, int entity)
        {
            bool ret = false;
            currentRecordingID = recording;
            fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
            fPosNext = fPosNextID[entity];
            if (fPosNext != -1)
                ret = true;
            return ret;
        }

        private bool SetTimestampReaderPosition(int recording, int entity, long timeStamp)
        {
            bool found = false;

            if (!RecordingHdr[recording].Index.ContainsKey(entity))
                fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
            else
            {
                if (RecordingHdr[recording].Index[entity][0, 0] > timeStamp)
                    fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
                else
                {
                    int count = RecordingHdr[recording].Index[entity].GetLength(0);
                    for (int i = 0; i < count; i++)
                    {
                        if (RecordingHdr[recording].Index[entity][i, 0] > timeStamp) break;
                        fPosNextID[entity] = RecordingHdr[recording].Index[entity][i, 1];
                    }
                }
            }

            if (fPosNextID[entity] == -1)
                return false;

            long fPos = fPosNextID[entity];
            long fPrev = -1;
            long fPrevID = -1;
            long fNext = -1;
            long fCurr, fPrevPrev, fPrevIDPrev, fNextPrev;
            do
            {
                fPrevPrev = fPrev;
                fPrevIDPrev = fPrevID;
                fNextPrev = fNext;
                fCurr = fPos;
                file.BaseStream.Seek(fCurr, SeekOrigin.Begin);

                ReadIntField(50);
                fPrev = ReadLongField(50);
                fPrevID = ReadLongField(50);
                fNext = ReadLongField(50);
                fPos = ReadLongField(50);

                long time = ReadLongField(50);
                long timeEnd = ReadLongField(50);

                if (time <= timeStamp && timeStamp < timeEnd)
                    found = true;
                else if (timeStamp < time) // continue until the first timestamp bigger than the given one 
                    found = true;
            } while ((fNext != -1) && (fPos != -1) && !found);

            if (found)
            {
                fPosPrev = fPrevPrev;
                fPosPrevID[entity] = fPrevIDPrev;
                fPosNext = fNextPrev;
                fPosNextID[entity] = fCurr;
                currentRecordingID = recording;
            }

            return found;
        }

        private bool SetEventReaderPosition(int recording, int entity, long timeStamp)
        {
            bool found = false;

            if (!RecordingHdr[recording].Index.ContainsKey(entity))
                fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
            else
            {
                if (RecordingHdr[recording].Index[entity][0, 0] > timeStamp)
                    fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
                else
                {
                    int count = RecordingHdr[recording].Index[entity].GetLength(0);
                    for (int i = 0; i < count; i++)
                    {
                        if (RecordingHdr[recording].Index[entity][i, 0] > timeStamp) break;
                        fPosNextID[entity] = RecordingHdr[recording].Index[entity][i, 1];
                    }
                }
            }

            if (fPosNextID[entity] == -1)
                return false;

            long fPos = fPosNextID[entity];
            long fPrev = -1;
            long fPrevID = -1;
            long fNext = -1;
            long fCurr, fPrevPrev, fPrevIDPrev, fNextPrev;

            do
            {
                fPrevPrev = fPrev;
                fPrevIDPrev = fPrevID;
                fNextPrev = fNext;
                fCurr = fPos;
                file.BaseStream.Seek(fCurr, SeekOrigin.Begin);

                ReadIntField(50);
                fPrev = ReadLongField(50);
                fPrevID = ReadLongField(50);
                fNext = ReadLongField(50);
                fPos = ReadLongField(50);

                long time = ReadLongField(50);
                long channelMask = ReadLongField(50);
                int dataBytes = ReadIntField(50);

                if (time >= timeStamp)
                    found = true;
            } while ((fNext != -1) && (fPos != -1) && !found);

            if (found)
            {
                fPosPrev = fPrevPrev;
                fPosPrevID[entity] = fPrevIDPrev;
                fPosNext = fNextPrev;
                fPosNextID[entity] = fCurr;
                currentRecordingID = recording;
            }
            else
            {
                fPosPrev = fNextPrev;
                fPosPrevID[entity] = fCurr;
                fPosNext = -1;
                fPosNextID[entity] = -1;
                currentRecordingID = recording;
            }

            return found;
        }

        private bool SetFrameReaderPosition(int recording, int entity, long timeStamp, int rawDataBytes)
        {
            bool found = false;

            if (!RecordingHdr[recording].Index.ContainsKey(entity))
                fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
            else
            {
                if (RecordingHdr[recording].Index[entity][0, 0] > timeStamp)
                    fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
                else
                {
                    int count = RecordingHdr[recording].Index[entity].GetLength(0);
                    for (int i = 0; i < count; i++)
                    {
                        if (RecordingHdr[recording].Index[entity][i, 0] > timeStamp) break;
                        fPosNextID[entity] = RecordingHdr[recording].Index[entity][i, 1];
                    }
                }
            }

            if (fPosNextID[entity] == -1)
                return false;

            long fPos = fPosNextID[entity];
            long fPrev = -1;
            long fPrevID = -1;
            long fNext = -1;
            long fCurr, fPrevPrev, fPrevIDPrev, fNextPrev;

            do
            {
                fPrevPrev = fPrev;
                fPrevIDPrev = fPrevID;
                fNextPrev = fNext;
                fCurr = fPos;
                file.BaseStream.Seek(fCurr, SeekOrigin.Begin);

                ReadIntField(50);
                fPrev = ReadLongField(50);
                fPrevID = ReadLongField(50);
                fNext = ReadLongField(50);
                fPos = ReadLongField(50);

                long time = ReadLongField(50);

                if (timeStamp <= time)
                    found = true;
            } while ((fNext != -1) && (fPos != -1) && !found);

            if (found)
            {
                fPosPrev = fPrevPrev;
                fPosPrevID[entity] = fPrevIDPrev;
                fPosNext = fNextPrev;
                fPosNextID[entity] = fCurr;
                currentRecordingID = recording;
            }

            return found;
        }

        private bool SetReaderPosition(int recording, int entity, long timeStamp, long tick, int rawDataBytes)
        {
            bool found = false;

            if (!RecordingHdr[recording].Index.ContainsKey(entity))
                fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
            else
            {
                if (RecordingHdr[recording].Index[entity][0, 0] > timeStamp)
                    fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
                else
                {
                    int count = RecordingHdr[recording].Index[entity].GetLength(0);
                    for (int i = 0; i < count; i++)
                    {
                        if (RecordingHdr[recording].Index[entity][i, 0] > timeStamp) break;
                        fPosNextID[entity] = RecordingHdr[recording].Index[entity][i, 1];
                    }
                }
            }

            if (fPosNextID[entity] == -1)
                return false;

            long fPos = fPosNextID[entity];
            long fPrev = -1;
            long fPrevID = -1;
            long fNext = -1;
            long fCurr, fPrevPrev, fPrevIDPrev, fNextPrev;

            do
            {
                fPrevPrev = fPrev;
                fPrevIDPrev = fPrevID;
                fNextPrev = fNext;
                fCurr = fPos;
                file.BaseStream.Seek(fCurr, SeekOrigin.Begin);

                ReadIntField(50);
                fPrev = ReadLongField(50);
                fPrevID = ReadLongField(50);
                fNext = ReadLongField(50);
                fPos = ReadLongField(50);

                long time = ReadLongField(50);
                int dataBytes = ReadIntField(50);
                long timeEnd = time + dataBytes / rawDataBytes * tick;

                if (time <= timeStamp && timeStamp < timeEnd)
                    found = true;
                else if (timeStamp < time) // continue until the first timestamp bigger than the given one 
                    found = true;
            } while ((fNext != -1) && (fPos != -1) && !found);

            if (found)
            {
                fPosPrev = fPrevPrev;
                fPosPrevID[entity] = fPrevIDPrev;
                fPosNext = fNextPrev;
                fPosNextID[entity] = fCurr;
                currentRecordingID = recording;
            }
            else
            {
                fPosPrev = fNextPrev;
                fPosPrevID[entity] = fCurr;
                fPosNext = -1;
                fPosNextID[entity] = -1;
                currentRecordingID = recording;
            }

            return found;
        }

        private bool SetSegmentReaderPosition(int recording, enSegmentSubType segmentSubType, long pre, int entity, long timeStamp, long tick, int rawDataBytes, bool forward, bool setToLastSegment)
        {
            bool found = false;

            if (!RecordingHdr[recording].Index.ContainsKey(entity))
                fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
            else
            {
                if (RecordingHdr[recording].Index[entity][0, 0] > timeStamp)
                    fPosNextID[entity] = RecordingHdr[recording].GetFPosFirstDataChunk(entity);
                else
                {
                    int count = RecordingHdr[recording].Index[entity].GetLength(0);
                    for (int i = 0; i < count; i++)
                    {
                        if (RecordingHdr[recording].Index[entity][i, 0] > timeStamp) break;
                        fPosNextID[entity] = RecordingHdr[recording].Index[entity][i, 1];
                    }
                }
            }

            if (fPosNextID[entity] == -1)
                return false;

            long fPos = fPosNextID[entity];
            long fPrev = -1;
            long fPrevID = -1;
            long fNext = -1;
            long fCurr, fPrevPrev, fPrevIDPrev, fNextPrev;

            do
            {
                fPrevPrev = fPrev;
                fPrevIDPrev = fPrevID;
                fNextPrev = fNext;
                fCurr = fPos;
                file.BaseStream.Seek(fCurr, SeekOrigin.Begin);

                ReadIntField(50);
                fPrev = ReadLongField(50);
                fPrevID = ReadLongField(50);
                fNext = ReadLongField(50);
                fPos = ReadLongField(50);
                if (segmentSubType == enSegmentSubType.INTEGER_WITH_PREPEND)
                    ReadLongField(50);

                long time = ReadLongField(50);
                ReadLongField(50);

                switch (segmentSubType)
                {
                    case enSegmentSubType.INTEGER:
                    case enSegmentSubType.INTEGER_IN_SEGMENT:
                        if (timeStamp <= time) // continue until the first timestamp bigger than the given one 
                            found = true;
                        break;
                    case enSegmentSubType.INTEGER_WITH_PREPEND:
                        if (timeStamp <= time + pre) // continue until the first timestamp bigger than the given one 
                            found = true;
                        break;
                    default:
                        return false;
                }
            } while ((fNext != -1) && (fPos != -1) && !found);

            if (found)
            {
                if (forward)
                {
                    fPosPrev = fPrevPrev;
                    fPosPrevID[entity] = fPrevIDPrev;
                    fPosNext = fNextPrev;
                    fPosNextID[entity] = fCurr;
                    currentRecordingID = recording;
                }
                else
                {
                    fPosPrev = fPrev;
                    fPosPrevID[entity] = fPrevID;
                    fPosNext = fNext;
                    fPosNextID[entity] = fPos;
                    currentRecordingID = recording;
                }
            }
            else
            {
                if (setToLastSegment)
                {
                    fPosPrev = fNextPrev;
                    fPosPrevID[entity] = fCurr;
                    fPosNext = fNextPrev;
                    fPosNextID[entity] = fCurr;
                    currentRecordingID = recording;
                }
                else
                {
                    fPosPrev = fNextPrev;
                    fPosPrevID[entity] = fCurr;
                    fPosNext = -1;
                    fPosNextID[entity] = -1;
                    currentRecordingID = recording;
                }
            }

            return found;
        }

        private FileHeader ReadFileHdr()
        {
            FileHeader fileHdr = new FileHeader();

            fileHdr.Magic = ReadStringField("FileID", 50);
            fileHdr.FileVersion = ReadIntField(50);
            fileHdr.FPosFirstRecordingHdr = ReadLongField(50);
            if (fileHdr.FileVersion > 13)
                fileHdr.MeaName = ReadStringField(100);
            else
                fileHdr.MeaName = ReadStringField(50);
            if (fileHdr.FileVersion >= 10)
            {
                fileHdr.MeaSN = ReadStringField(50);
                if (fileHdr.FileVersion > 13)
                    fileHdr.MeaLayout = ReadStringField(100);
                else
                    fileHdr.MeaLayout = ReadStringField(50);
            }
            else
                ReadIntField(50);
            ReadStringField(50);
            fileHdr.DateTicks = ReadLongField(50);
            fileHdr.ProgramName = ReadStringField(50);
            fileHdr.ProgramVersion = ReadStringField(50);
            fileHdr.Guid = new Guid(ReadStringField(50));
            if (fileHdr.FileVersion >= 13)
            {
                enUnit unit = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
                int unitExp = ReadIntField(50);
                fileHdr.TickUnit = new Unit(unit, unitExp);
            }

            fileHdr.Comment = ReadStringField(fieldCommentSize);
            fileHdr.CheckSum = ReadLongField(50);

            return fileHdr;
        }

        private RecordingHeader ReadRecordingHdr(long fPos)
        {
            file.BaseStream.Seek(fPos, SeekOrigin.Begin);

            RecordingHeader hdr = new RecordingHeader();

            hdr.RecordingID = ReadIntField("RecordingID", 50);
            hdr.FPosFirstChunk = ReadLongField(50);
            hdr.FPosNextRecordingHdr = ReadLongField(50);

            // Since file version 10
            if (FileHdr.FileVersion >= 10)
            {
                hdr.FPosEntitySizes = ReadLongField(50);
                ReadEntitySizes(hdr, hdr.FPosEntitySizes);
            }

            hdr.RecordingType = ReadStringField(50);
            hdr.TimeStamp = ReadLongField(50);
            hdr.Duration = ReadLongField(50);
            if (FileHdr.FileVersion > 13)
                hdr.Label = ReadStringField(200);
            else
                hdr.Label = ReadStringField(50);

            if (FileHdr.FileVersion < 7)
            {
                ReadInfosFileVersionPre7(hdr);
            }
            else if (FileHdr.FileVersion == 7)
            {
                ReadInfosFileVersion7(hdr);
            }
            else
            {
                int streams = ReadIntField("Streams", 50);
                for (int i = 0; i < streams; i++)
                {
                    // Get stream info from file
                    Guid stream = new Guid(ReadStringField("Stream", 50));
                    enStreamType streamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50));
                    if (streamType == enStreamType.FRAME)
                        ReadRecordingHeaderFrameStream(hdr, stream);
                    else if (streamType == enStreamType.CHANNEL)
                        ReadRecordingHeaderAnalogStream(hdr, stream);
                    else if (streamType == enStreamType.EVENT)
                        ReadRecordingHeaderEventStream(hdr, stream);
                    else if (streamType == enStreamType.SEGMENT)
                        ReadRecordingHeaderSegmentStream(hdr, stream);
                    else if (streamType == enStreamType.TIMESTAMP)
                        ReadRecordingHeaderTimeStampStream(hdr, stream);
                }
            }

            hdr.Comment = ReadStringField(fieldCommentSize);

            return hdr;
        }

        private void ReadInfosFileVersionPre7(RecordingHeader hdr)
        {
            #region ReadFrames
            // Read as List<InfoStreamFrame>
            int frames = ReadIntField("Frames", 50);
            if (frames > 0)
            {
                InfoStreamFrame stream = new InfoStreamFrame();
                // Get stream info from file
                stream.Stream = Guid.NewGuid();
                stream.StreamType = enStreamType.FRAME;
                stream.DataSubType = enFrameSubType.LONG;
                stream.SourceStream = Guid.Empty;

                // Check for existence
                if (!hdr.FrameStreams.ContainsKey(stream.Stream))
                {
                    // Add stream to dictionary
                    hdr.FrameStreams.Add(stream.Stream, stream);
                    hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());

                    for (int j = 0; j < frames; j++) //frames
                    {
                        // Open possible chunk
                        int entity = ReadInfoHeader(hdr);

                        // Get stream entity info from file
                        InfoFrame frame = ReadInfoFrame();

                        // Add stream entity to stream
                        hdr.FrameStreams[stream.Stream].Entities.Add(frame);
                        hdr.EntityMap[stream.Stream].Add(frame.ID, entity);
                        hdr.EntitySizes.Add(entity, hdr.Duration / frame.Tick);
                    }
                }
            }
            #endregion

            #region Read Channels
            // Read as List<InfoStreamAnalog>
            int channels = ReadIntField("Channels", 50);
            if (channels > 0)
            {
                InfoStreamAnalog stream = new InfoStreamAnalog();
                // Get stream info from file
                stream.Stream = Guid.NewGuid();
                stream.StreamType = enStreamType.CHANNEL;
                stream.DataSubType = enAnalogSubType.INTEGER;
                stream.SourceStream = Guid.Empty;

                // Check for existance
                if (!hdr.AnalogStreams.ContainsKey(stream.Stream))
                {
                    // Add stream to dictionary
                    hdr.AnalogStreams.Add(stream.Stream, stream);
                    hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());

                    for (int j = 0; j < channels; j++) // channels
                    {
                        // Open possible chunk
                        int entity = ReadInfoHeader(hdr);

                        // Get stream entity info from file
                        InfoChannel channel = ReadInfoChannel();

                        // Add stream entity to stream
                        hdr.AnalogStreams[stream.Stream].Entities.Add(channel);
                        hdr.EntityMap[stream.Stream].Add(channel.ID, entity);
                        hdr.EntitySizes.Add(entity, hdr.Duration / channel.Tick);
                    }
                }
            }
            #endregion

            #region Read Events
            ReadIntField("Events", 50);
            #endregion

            // Read as List<InfoStreamSegment>
            int segments = ReadIntField("Segments", 50);
            if (segments > 0)
            {
                InfoStreamSegment stream = new InfoStreamSegment();
                // Get stream info from file
                stream.Stream = Guid.NewGuid();
                stream.StreamType = enStreamType.SEGMENT;
                stream.DataSubType = enSegmentSubType.INTEGER_WITH_PREPEND;
                stream.SourceStream = Guid.Empty;

                // Check for existance
                if (!hdr.SegmentStreams.ContainsKey(stream.Stream))
                {
                    // Add stream to dictionary
                    hdr.SegmentStreams.Add(stream.Stream, stream);
                    hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());

                    for (int j = 0; j < segments; j++)
                    {
                        // Open possible chunk
                        int entity = ReadInfoHeader(hdr);

                        // Get stream entity info from file
                        InfoSegment segment = ReadInfoSegment();

                        // Add stream entity to stream
                        hdr.SegmentStreams[stream.Stream].Entities.Add(segment);
                        hdr.EntityMap[stream.Stream].Add(segment.ID, entity);
                        hdr.EntitySizes.Add(entity, 1);
                    }
                }
            }
        }

        private void ReadInfosFileVersion7(RecordingHeader hdr)
        {
            // Read as List<InfoStreamFrame>
            int frameStreams = ReadIntField("FrameStreams", 50);
            for (int i = 0; i < frameStreams; i++)
            {
                InfoStreamFrame stream = new InfoStreamFrame();

                // Get stream info from file
                stream.Stream = new Guid(ReadStringField("Stream", 50));
                stream.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50));
                stream.DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadStringField(50));
                stream.SourceStream = Guid.Empty;

                // Check for existence
                if (!hdr.FrameStreams.ContainsKey(stream.Stream))
                {
                    // Add stream to dictionary
                    hdr.FrameStreams.Add(stream.Stream, stream);
                    hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());

                    int entities = ReadIntField("Entities", 50);
                    for (int j = 0; j < entities; j++)
                    {
                        // Open possible chunk
                        int entity = ReadInfoHeader(hdr);

                        // Get stream entity info from file
                        InfoFrame frame = ReadInfoFrame();

                        // Add stream entity to stream
                        hdr.FrameStreams[stream.Stream].Entities.Add(frame);
                        hdr.EntityMap[stream.Stream].Add(frame.ID, entity);
                        hdr.EntitySizes.Add(entity, hdr.Duration / frame.Tick);
                    }
                }
            }

            // Read as List<InfoStreamAnalog>
            int analogStreams = ReadIntField("AnalogStreams", 50);
            for (int i = 0; i < analogStreams; i++)
            {
                InfoStreamAnalog stream = new InfoStreamAnalog();

                // Get stream info from file
                stream.Stream = new Guid(ReadStringField("Stream", 50));
                stream.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50));
                stream.DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadStringField(50));
                stream.SourceStream = Guid.Empty;

                // Check for existance
                if (!hdr.AnalogStreams.ContainsKey(stream.Stream))
                {
                    // Add stream to dictionary
                    hdr.AnalogStreams.Add(stream.Stream, stream);
                    hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());

                    int entities = ReadIntField("Entities", 50);
                    for (int j = 0; j < entities; j++)
                    {
                        // Open possible chunk
                        int entity = ReadInfoHeader(hdr);

                        // Get stream entity info from file
                        InfoChannel channel = ReadInfoChannel();

                        // Add stream entity to stream
                        hdr.AnalogStreams[stream.Stream].Entities.Add(channel);
                        hdr.EntityMap[stream.Stream].Add(channel.ID, entity);
                        hdr.EntitySizes.Add(entity, hdr.Duration / channel.Tick);
                    }
                }
            }

            ReadIntField("EventStreams", 50);

            // Read as List<InfoStreamSegment>
            int segmentStreams = ReadIntField("SegmentStreams", 50);
            for (int i = 0; i < segmentStreams; i++)
            {
                InfoStreamSegment stream = new InfoStreamSegment();

                // Get stream info from file
                stream.Stream = new Guid(ReadStringField("Stream", 50));
                stream.StreamType = (enStreamType)Enum.Parse(typeof(enStreamType), ReadStringField(50));
                stream.DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadStringField(50));
                stream.SourceStream = Guid.Empty;

                // Check for existance
                if (!hdr.SegmentStreams.ContainsKey(stream.Stream))
                {
                    // Add stream to dictionary
                    hdr.SegmentStreams.Add(stream.Stream, stream);
                    hdr.EntityMap.Add(stream.Stream, new Dictionary<int, int>());

                    int entities = ReadIntField("Entities", 50);
                    for (int j = 0; j < entities; j++) //segments
                    {
                        // Open possible chunk
                        int entity = ReadInfoHeader(hdr);

                        // Get stream entity info from file
                        InfoSegment segment = ReadInfoSegment();

                        // Add stream entity to stream
                        hdr.SegmentStreams[stream.Stream].Entities.Add(segment);
                        hdr.EntityMap[stream.Stream].Add(segment.ID, entity);
                        hdr.EntitySizes.Add(entity, 1);
                    }
                }
            }
        }

        private void ReadRecordingHeaderFrameStream(RecordingHeader hdr, Guid stream)
        {
            // Read as List<InfoStreamFrame>
            InfoStreamFrame frameStream = new InfoStreamFrame();
            // Get stream info from file
            frameStream.Stream = stream;
            frameStream.StreamType = enStreamType.FRAME;
            frameStream.DataSubType = (enFrameSubType)Enum.Parse(typeof(enFrameSubType), ReadStringField(50));
            if (FileHdr.FileVersion > 13)
                frameStream.Label = ReadStringField(200);
            else
                frameStream.Label = ReadStringField(50);
            frameStream.SourceStream = new Guid(ReadStringField(100));

            // Check for existence
            if (!hdr.FrameStreams.ContainsKey(frameStream.Stream))
            {
                // Add stream to dictionary
                hdr.FrameStreams.Add(frameStream.Stream, frameStream);
                hdr.EntityMap.Add(frameStream.Stream, new Dictionary<int, int>());

                int entities = ReadIntField("Entities", 50);
                for (int j = 0; j < entities; j++)
                {
                    // Open possible chunk
                    int entity = ReadInfoHeader(hdr);

                    // Get stream entity info from file
                    InfoFrame frame = ReadInfoFrame();

                    // Add stream entity to stream
                    hdr.FrameStreams[frameStream.Stream].Entities.Add(frame);
                    hdr.EntityMap[frameStream.Stream].Add(frame.ID, entity);
                }
            }
        }

        private void ReadRecordingHeaderAnalogStream(RecordingHeader hdr, Guid stream)
        {
            // Read as List<InfoStreamAnalog>
            InfoStreamAnalog analogStream = new InfoStreamAnalog();
            // Get stream info from file
            analogStream.Stream = stream;
            analogStream.StreamType = enStreamType.CHANNEL;
            analogStream.DataSubType = (enAnalogSubType)Enum.Parse(typeof(enAnalogSubType), ReadStringField(50));
            // Since file version 10
            if (FileHdr.FileVersion >= 10)
            {
                if (FileHdr.FileVersion > 13)
                    analogStream.Label = ReadStringField(200);
                else
                    analogStream.Label = ReadStringField(50);
            }
            analogStream.SourceStream = new Guid(ReadStringField(100));

            // Check for existance
            if (!hdr.AnalogStreams.ContainsKey(analogStream.Stream))
            {
                // Add stream to dictionary
                hdr.AnalogStreams.Add(analogStream.Stream, analogStream);
                hdr.EntityMap.Add(analogStream.Stream, new Dictionary<int, int>());

                int entities = ReadIntField("Entities", 50);
                for (int j = 0; j < entities; j++)
                {
                    // Open possible chunk
                    int entity = ReadInfoHeader(hdr);

                    // Get stream entity info from file
                    InfoChannel channel = ReadInfoChannel();

                    // Add stream entity to stream
                    hdr.AnalogStreams[analogStream.Stream].Entities.Add(channel);
                    hdr.EntityMap[analogStream.Stream].Add(channel.ID, entity);
                }
            }
        }

        private void ReadRecordingHeaderEventStream(RecordingHeader hdr, Guid stream)
        {
            // Read as List<InfoStreamEvent>
            InfoStreamEvent eventStream = new InfoStreamEvent();
            // Get stream info from file
            eventStream.Stream = stream;
            eventStream.StreamType = enStreamType.EVENT;

            eventStream.DataSubType = (enEventSubType)Enum.Parse(typeof(enEventSubType), ReadStringField(50));
            if (FileHdr.FileVersion > 13)
                eventStream.Label = ReadStringField(200);
            else
                eventStream.Label = ReadStringField(50);

            eventStream.SourceStream = new Guid(ReadStringField(100));

            // Check for existance
            if (!hdr.EventStreams.ContainsKey(eventStream.Stream))
            {
                // Add stream to dictionary
                hdr.EventStreams.Add(eventStream.Stream, eventStream);
                hdr.EntityMap.Add(eventStream.Stream, new Dictionary<int, int>());

                int entities = ReadIntField("Entities", 50);
                for (int j = 0; j < entities; j++)
                {
                    // Open possible chunk
                    int entity = ReadInfoHeader(hdr);

                    // Get stream entity info from file
                    InfoEvent evt = ReadInfoEvent();

                    // Add stream entity to stream
                    hdr.EventStreams[eventStream.Stream].Entities.Add(evt);
                    hdr.EntityMap[eventStream.Stream].Add(evt.ID, entity);
                }
            }

        }

        private void ReadRecordingHeaderTimeStampStream(RecordingHeader hdr, Guid stream)
        {
            InfoStreamTimeStamp timeStampStream = new InfoStreamTimeStamp();
            // Get stream info from file
            timeStampStream.Stream = stream;
            timeStampStream.StreamType = enStreamType.TIMESTAMP;
            timeStampStream.DataSubType = (enTimeStampSubType)Enum.Parse(typeof(enTimeStampSubType), ReadStringField(50));
            if (FileHdr.FileVersion > 13)
                timeStampStream.Label = ReadStringField(200);
            else
                timeStampStream.Label = ReadStringField(50);

            timeStampStream.SourceStream = new Guid(ReadStringField(100));

            // Check for existance
            if (!hdr.TimeStampStreams.ContainsKey(timeStampStream.Stream))
            {
                // Add stream to dictionary
                hdr.TimeStampStreams.Add(timeStampStream.Stream, timeStampStream);
                hdr.EntityMap.Add(timeStampStream.Stream, new Dictionary<int, int>());

                int entities = ReadIntField("Entities", 50);
                for (int j = 0; j < entities; j++)
                {
                    // Open possible chunk
                    int entity = ReadInfoHeader(hdr);

                    // Get stream entity info from file
                    InfoTimeStamp ts = ReadInfoTimeStamp();

                    // Add stream entity to stream
                    hdr.TimeStampStreams[timeStampStream.Stream].Entities.Add(ts);
                    hdr.EntityMap[timeStampStream.Stream].Add(ts.ID, entity);
                }
            }
        }

        private void ReadRecordingHeaderSegmentStream(RecordingHeader hdr, Guid stream)
        {
            // Read as List<InfoStreamSegment>
            InfoStreamSegment segmentStream = new InfoStreamSegment();
            // Get stream info from file
            segmentStream.Stream = stream;
            segmentStream.StreamType = enStreamType.SEGMENT;
            segmentStream.DataSubType = (enSegmentSubType)Enum.Parse(typeof(enSegmentSubType), ReadStringField(50));
            // Since file version 10
            if (FileHdr.FileVersion > 9)
            {
                if (FileHdr.FileVersion > 13)
                    segmentStream.Label = ReadStringField(200);
                else
                    segmentStream.Label = ReadStringField(50);
            }
            segmentStream.SourceStream = new Guid(ReadStringField(100));

            // Check for existance
            if (!hdr.SegmentStreams.ContainsKey(segmentStream.Stream))
            {
                // Add stream to dictionary
                hdr.SegmentStreams.Add(segmentStream.Stream, segmentStream);
                hdr.EntityMap.Add(segmentStream.Stream, new Dictionary<int, int>());

                int entities = ReadIntField("Entities", 50);
                for (int j = 0; j < entities; j++)
                {
                    // Open possible chunk
                    int entity = ReadInfoHeader(hdr);

                    // Get stream entity info from file
                    InfoSegment segment = ReadInfoSegment();

                    // Add stream entity to stream
                    hdr.SegmentStreams[segmentStream.Stream].Entities.Add(segment);
                    hdr.EntityMap[segmentStream.Stream].Add(segment.ID, entity);
                }
            }
        }

        private int ReadInfoHeader(RecordingHeader hdr)
        {
            int entity = -1;

            // Read entity header
            if (FileHdr.FileVersion > 6)
                entity = ReadIntField("Entity", 50);
            else
                entity = ReadIntField("StreamID", 50);
            long fPosFirstEntityChunk = ReadLongField(50);
            hdr.FPosFirstEntityChunk.Add(entity, fPosFirstEntityChunk);
            long fPosIndex = ReadLongField(50);
            ReadIndex(hdr, fPosIndex);

            return entity;
        }

        private InfoFrame ReadInfoFrame()
        {
            InfoFrame frame = new InfoFrame();

            // Read reference frame
            int frameLeft = ReadIntField(50);
            int frameTop = ReadIntField(50);
            int frameRight = ReadIntField(50);
            int frameBottom = ReadIntField(50);
            frame.ReferenceFrame = new Frame(frameLeft, frameTop, frameRight, frameBottom);
            // Read ID
            frame.ID = ReadIntField(50);
            // Since file version 8
            if (FileHdr.FileVersion >= 8)
                frame.GroupID = ReadIntField(50);
            if (FileHdr.FileVersion > 13)
                frame.Label = ReadStringField(200);
            else
                frame.Label = ReadStringField(50);

            // Read read out frame
            int outFrameLeft = ReadIntField(50);
            int outFrameTop = ReadIntField(50);
            int outFrameRight = ReadIntField(50);
            int outFrameBottom = ReadIntField(50);
            frame.Frame = new Frame(outFrameLeft, outFrameTop, outFrameRight, outFrameBottom);
            frame.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadStringField(50));
            frame.ADZero = ReadIntField(50);
            if (FileHdr.FileVersion >= 12)
                frame.ADCBits = ReadIntField(50);
            if (FileHdr.FileVersion >= 7)
            {
                enUnit unit = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
                int unitExp = ReadIntField(50);
                frame.Unit = new Unit(unit, unitExp);
            }
            int conversionFactors = ReadIntField("ConversionFactors", 50);
            if (FileHdr.FileVersion > 10)
            {
                string[] values = ReadField().Split(' ');
                int k = 0;
                for (int i = frame.Frame.Left; i <= frame.Frame.Right; i++)
                {
                    for (int j = frame.Frame.Top; j <= frame.Frame.Bottom; j++)
                    {
                        frame.SetSensorConversionFactor(i, j, long.Parse(values[k]));
                        k++;
                    }
                }
            }
            else
            {
                for (int i = 0; i < conversionFactors; i++)
                {
                    if (FileHdr.FileVersion < 7)
                    {
                        ReadIntField(20);
                        ReadIntField(20);
                    }
                    long conversionFactor = ReadIntField(20);
                    int x = i / frame.ReferenceFrame.Height;
                    int y = i % frame.ReferenceFrame.Height;
                    frame.SetSensorConversionFactor(x + 1, y + 1, conversionFactor);
                }
            }
            frame.Tick = ReadLongField(50);

            frame.HighPassFilterType = ReadStringField(50);
            frame.HighPassFilterOrder = ReadIntField(50);
            frame.HighPassFilterCutOffFrequency = ReadDecimalField(50);
            frame.LowPassFilterType = ReadStringField(50);
            frame.LowPassFilterOrder = ReadIntField(50);
            frame.LowPassFilterCutOffFrequency = ReadDecimalField(50);
            return frame;
        }

        private InfoChannel ReadInfoChannel()
        {
            InfoChannel channel = new InfoChannel();
            // Read channel ID
            channel.ID = ReadIntField(50);
            // Since file version 8
            if (FileHdr.FileVersion >= 8)
                channel.GroupID = ReadIntField(50);
            if (FileHdr.FileVersion > 13)
                channel.Label = ReadStringField(200);
            else
                channel.Label = ReadStringField(50);

            channel.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadStringField(50));
            channel.ADZero = ReadIntField(50);
            if (FileHdr.FileVersion >= 12)
                channel.ADCBits = ReadIntField(50);
            if (FileHdr.FileVersion >= 7)
            {
                enUnit unit = (enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50));
                int unitExp = ReadIntField(50);
                channel.Unit = new Unit(unit, unitExp);
            }
            channel.ConversionFactor = ReadLongField(50);

            if (FileHdr.FileVersion >= 18)
                channel.Offset = ReadIntField(20);
            if (FileHdr.FileVersion > 15)
                channel.ElectrodeGroup = ReadIntField(20);

            channel.Tick = ReadLongField(50);

            channel.HighPassFilterType = ReadStringField(50);
            channel.HighPassFilterOrder = ReadIntField(50);
            channel.HighPassFilterCutOffFrequency = ReadDecimalField(50);
            channel.LowPassFilterType = ReadStringField(50);
            channel.LowPassFilterOrder = ReadIntField(50);
            channel.LowPassFilterCutOffFrequency = ReadDecimalField(50);
            return channel;
        }

        private InfoEvent ReadInfoEvent()
        {
            InfoEvent stream = new InfoEvent();
            // Read event ID
            stream.ID = ReadIntField(50);
            stream.GroupID = ReadIntField(50);
            if (FileHdr.FileVersion > 13)
                stream.Label = ReadStringField(200);
            else
                stream.Label = ReadStringField(50);

            stream.RawDataType = (enRawDataType)Enum.Parse(typeof(enRawDataType), ReadStringField(50));

            // Read number of source channel entries
            int sourceChannels = ReadIntField("SourceChannels", 50);
            for (int i = 0; i < sourceChannels; i++)
            {
                // Get source channel info from file
                InfoChannel channel = ReadInfoChannel();

                // Add source channel to stream
                stream.SourceChannels.Add(channel.ID, channel);
            }
            return stream;
        }

        private InfoTimeStamp ReadInfoTimeStamp()
        {
            InfoTimeStamp stream = new InfoTimeStamp();
            // Read timestamp ID
            stream.ID = ReadIntField(50);
            stream.GroupID = ReadIntField(50);
            if (FileHdr.FileVersion > 13)
                stream.Label = ReadStringField(200);
            else
                stream.Label = ReadStringField(50);

            Unit tickUnit = new Unit((enUnit)Enum.Parse(typeof(enUnit), ReadStringField(50)),
                ReadIntField(50));
            stream.Unit = tickUnit;

            // Read number of source channel entries
            int sourceChannels = ReadIntField("SourceChannels", 50);
            for (int i = 0; i < sourceChannels; i++)
            {
                // Get source channel info from file
                InfoChannel channel = ReadInfoChannel();

                // Add source channel to stream
                stream.SourceChannels.Add(channel.ID, channel);
            }
            return stream;
        }

        private InfoSegment ReadInfoSegment()
        {
            InfoSegment segment = new InfoSegment();
            // Read segment ID since V7
            if (FileHdr.FileVersion >= 7)
                segment.ID = ReadIntField(50);
            // Since file version 8
            if (FileHdr.FileVersion >= 8)
                segment.GroupID = ReadIntField(50);
            segment.SegmentType = (enSegmentType)Enum.Parse(typeof(enSegmentType), ReadStringField(50));
            if (FileHdr.FileVersion > 13)
                segment.Label = ReadStringField(200);
            else
                segment.Label = ReadStringField(50);
            segment.PreInterval = ReadIntField(50);
            segment.PostInterval = ReadIntField(50);

            // Read number of source channel entries
            int sourceChannels = ReadIntField("SourceChannels", 50);
            for (int i = 0; i < sourceChannels; i++)
            {
                // Get source channel info from file
                InfoChannel channel = ReadInfoChannel();

                // Add source channel to stream
                segment.SourceChannels.Add(channel.ID, channel);
            }
            if (FileHdr.FileVersion < 7)
            {
                List<int> sourceChannelIDList = new List<int>(segment.SourceChannels.Keys);
                segment.ID = segment.SourceChannels[sourceChannelIDList[0]].ID;
            }

            return segment;
        }

        private void ReadEntitySizes(RecordingHeader hdr, long fPos)
        {
            if (fPos == -1)
                return;

            long pos = file.BaseStream.Position;

            // Seek position of chunk
            file.BaseStream.Seek(fPos, SeekOrigin.Begin);

            int entities = ReadIntField("EntitySizes", 50);
            for (int i = 0; i < entities; i++)
            {
                int entity = ReadIntField("Entity", 50);
                long size = ReadLongField("Size", 50);
                hdr.EntitySizes.Add(entity, size);
            }

            // Restore position of stream
            file.BaseStream.Seek(pos, SeekOrigin.Begin);
        }

        private void ReadIndex(RecordingHeader hdr, long fPos)
        {
            if (fPos == -1)
                return;

            long pos = file.BaseStream.Position;

            // Seek position of chunk
            file.BaseStream.Seek(fPos, SeekOrigin.Begin);

            int id;
            if (FileHdr.FileVersion > 6)
                id = ReadIntField("EntityIndex", 50);
            else
                id = ReadIntField("StreamIDIndex", 50);

            int noValues = ReadIntField(50);
            if (noValues > 0)
            {
                int rawDataLength = CheckCount(noValues, 8) * 8;
                byte[] rawData = ReadRawData(rawDataLength);
                long[] dataValues = new long[noValues];
                Buffer.BlockCopy(rawData, 0, dataValues, 0, rawDataLength);

                hdr.Index.Add(id, new long[noValues / 2, 2]);
                int i = 0;
                int j = 0;
                hdr.Index[id][i, j] = dataValues[0];
                for (int k = 1; k < dataValues.Length; k++)
                {
                    if ((k % 2) == 0)
                    {
                        i++;
                        j = 0;
                    }
                    else
                        j = 1;

                    hdr.Index[id][i, j] = dataValues[k];
                }
            }

            // Restore position of stream
            file.BaseStream.Seek(pos, SeekOrigin.Begin);
        }

        private string ReadStringField(int fieldSize)
        {
            string[] field = ReadField(fieldSize);
            if (field.Length > 1)
                return field[1];

            return "";
        }

        private int ReadIntField(int fieldSize)
        {
            string[] field = ReadField(fieldSize);
            if (field.Length > 1)
                return int.Parse(field[1]);

            return 0;
        }

        private long ReadLongField(int fieldSize)
        {
            string[] field = ReadField(fieldSize);
            if (field.Length > 1)
                return long.Parse(field[1]);

            return 0;
        }

        private double ReadDoubleField(int fieldSize)
        {
            string[] field = ReadField(fieldSize);
            if (field.Length > 1)
                return double.Parse(field[1]);

            return 0;
        }

        private decimal ReadDecimalField(int fieldSize)
        {
            string[] field = ReadField(fieldSize);
            if (field.Length > 1)
                return decimal.Parse(field[1], culture);

            return 0;
        }

        private string ReadStringField(string identifier, int fieldSize)
        {
            string[] field = ReadField(fieldSize);

            if (field.Length > 1 && field[0].Replace(eol, "") == identifier)
                return field[1];

            throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
        }

        private int ReadIntField(string identifier, int fieldSize)
        {
            string[] field = ReadField(fieldSize);

            if (field.Length > 1 && field[0].Replace(eol, "") == identifier)
                return int.Parse(field[1]);

            throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
        }

        private long ReadLongField(string identifier, int fieldSize)
        {
            string[] field = ReadField(fieldSize);

            if (field.Length > 1 && field[0].Replace(eol, "") == identifier)
                return long.Parse(field[1]);

            throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
        }

        private double ReadDoubleField(string identifier, int fieldSize)
        {
            string[] field = ReadField(fieldSize);

            if (field.Length > 1 && field[0].Replace(eol, "") == identifier)
                return double.Parse(field[1]);

            throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
        }

        private decimal ReadDecimalField(string identifier, int fieldSize)
        {
            string[] field = ReadField(fieldSize);

            if (field.Length > 1 && field[0].Replace(eol, "") == identifier)
                return decimal.Parse(field[1], culture);

            throw new ExcFileIO("Wrong File Format. Can not find " + identifier);
        }

        private string[] ReadField(int fieldSize)
        {
            string field = new string(file.ReadChars(fieldSize));
            return field.Split(new[] { '=' }, 2).Select(str => str.Trim()).ToArray();
        }

        private string ReadField()
        {
            int size = CheckCount(ReadIntField("FieldSize", 50), 1);
            return new string(file.ReadChars(size));
        }

        private int CheckCount(int count, int bytesPerItem)
        {
            long remaining = file.BaseStream.Length - file.BaseStream.Position;
            if (count < 0 || (long)count * bytesPerItem > remaining)
                throw new ExcFileIO("Wrong File Format. Invalid size: " + count);
            return count;
        }

        private byte[] ReadRawData(int dataBytes)
        {
            CheckCount(dataBytes, 1);
            byte[] rawData = file.ReadBytes(dataBytes);
            if (rawData.Length != dataBytes)
                throw new ExcFileIO("Wrong File Format. Unexpected end of data");
            return rawData;
        }
    }
}
