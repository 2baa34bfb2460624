using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Interface for the raw data reader
    /// </summary>
    public interface IRawDataReader
    {
        /// <summary>
        /// Gets the file header information
        /// </summary>
        FileHeader FileHdr { get; }

        
        /// <summary>
        /// Define a raw data file to read
        /// </summary>
        /// <param name="fileName">file name as a string</param>
        void FileOpen(string fileName);

        
        /// <summary>
        /// Closes the currently open file
        /// </summary>
        void FileClose();

        
        /// <summary>
        /// Get all recording headers present in the file
        /// </summary>
        Dictionary<int, RecordingHeader> RecordingHdr { get; }


        /// <summary>
        /// Gets the recordings within a file.
        /// </summary>
        List<int> Recordings { get; }


        /// <summary>
        /// Gets the file information of the given file.
        /// </summary>
        /// <param name="fileName">File.</param>
        InfoFile GetFileInfo(string fileName);


        #region READER METHODS FOR SEQUENTIAL READING
        
        /// <summary>
        /// Sets reader for sequential reading. Reference position is start of file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">stream uuid</param>
        /// <param name="id">type id of the stream</param>
        /// <returns>true if successful</returns>
        bool SetReaderPosition(int recording, Guid stream, int id);
        

         /// <summary>
        /// Sets reader for sequential reading. Reference position is start of file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">stream uuid</param>
        /// <returns>true if successful</returns>
        bool SetReaderPosition(int recording, Guid stream);


        /// <summary>
        /// Sets reader for sequential reading. Reference position is start of file.
        /// Method can be applied for analog, frame, event and segment data
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">stream uuid</param>
        /// <param name="id">type id of the stream</param>
        /// <param name="timeStamp">start time in us</param>
        /// <returns>true if successful</returns>
        bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp);
        

        /// <summary>
        /// Sets reader for sequential reading. Reference position is start of file.
        /// Method applied for analog data
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">stream uuid</param>
        /// <param name="channelIDs">type ids of the channels to be includeded</param>
        /// <param name="timeStamp">start time in us</param>
        /// <returns>true if successful</returns>
        bool SetReaderPosition(int recording, Guid stream, List<int> channelIDs, long timeStamp);


        /// <summary>
        /// Sets reader for sequential reading. Reference position is given by timestamp.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">stream uuid</param>
        /// <param name="id">type id of the stream</param>
        /// <param name="timeStamp">start time (in us), also the reference timestamp</param>
        /// <param name="forward">scan direction; true: forward, false: backward</param>
        /// <returns>true if successful</returns>
        bool SetReaderPosition(int recording, Guid stream, int id, long timeStamp, bool forward);
        
        
        /// <summary>
        /// Sets reader for sequential reading. Reference position is given by timestamp.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">stream uuid</param>
        /// <param name="timeStamp">start time (in us), also the reference timestamp</param>
        /// <returns>true if successful</returns>
        bool SetReaderPosition(int recording, Guid stream, long timeStamp);


        /// <summary>
        /// Reads next Analog data
        /// </summary>
        /// <param name="stream">stream uuid</param>
        /// <param name="id">type id of the stream</param>
        /// <returns>DataChunk</returns>
        DataChunk<T> ReadNextAnalog<T>(Guid stream, int id, int typeSize) where T : struct;


        /// <summary>
        /// Reads next Analog data
        /// </summary>
        /// <param name="stream">stream uuid</param>
        /// <param name="id">type id of the stream</param>
        /// <returns>DataChunk</returns>
        DataChunk<T> ReadNextAnalogForTheSameID<T>(Guid stream, int id, int typeSize) where T : struct;


        /// <summary>
        /// Reads next Frame
        /// </summary>
        /// <param name="stream">stream uuid</param>
        /// <param name="id">type id of the stream</param>
        /// <returns>DataChunk</returns>
        DataChunk<T> ReadNextFrame<T>(Guid stream, int id, int typeSize) where T : struct;


        /// <summary>
        /// Reads next Event
        /// </summary>
        /// <param name="stream">stream uuid</param>
        /// <param name="eventID">type id of the stream</param>
        /// <returns>DataEvent</returns>
        DataEvent<T> ReadNextEvent<T>(Guid stream, int eventID, int typeSize) where T : struct;


        /// <summary>
        /// Reads next Segment
        /// </summary>
        /// <param name="stream">stream uuid</param>
        /// <param name="segmentID">type id of the stream</param>
        /// <returns>DataSegment</returns>
        DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int typeSize) where T : struct;


        /// <summary>
        /// Overload of ReadNextSegment with an extra int unit argument placed before typeSize. C#
        /// picks the overload by argument count, so a call with three ints after the stream binds
        /// to the other overload and one with four binds here. Mixing up unit and typeSize
        /// therefore still compiles.
        /// </summary>
        DataSegment<T> ReadNextSegment<T>(Guid stream, int segmentID, int unit, int typeSize) where T : struct;


         /// <summary>
        /// Reads next numberOfSegments Segments
        /// </summary>
        /// <param name="stream">stream uuid</param>
        /// <param name="segmentID">type id of the stream</param>
        /// <returns>List of DataSegment</returns>
        List<DataSegment<T>> ReadSegments<T>(Guid stream, int segmentID, int typeSize, int numberOfSegments, bool forward) where T : struct;


        /// <summary>
        /// Reads next Averages
        /// </summary>
        /// <param name="stream">stream uuid</param>
        /// <param name="averageID">type id of the stream</param>
        /// <returns>DataAverage</returns>
        DataAverage<T> ReadNextAverage<T>(Guid stream, int averageID, int typeSize) where T : struct;


        /// <summary>
        /// Reads next numberOfSegments Averages
        /// </summary>
        /// <param name="stream">stream uuid</param>
        /// <param name="averageID">type id of the stream</param>
        /// <returns>List of DataAverage</returns>
        List<DataAverage<T>> ReadAverages<T>(Guid stream, int averageID, int typeSize, int numberOfSegments, bool forward) where T : struct;


        /// <summary>
        /// Reads next Timestamps
        /// </summary>
        /// <param name="stream">stream uuid</param>
        /// <param name="timeStampID">type id of the stream</param>
        /// <returns>DataTimeStamp</returns>
        DataTimeStamp ReadNextTimeStamp(Guid stream, int timeStampID);
        #endregion
        

        #region READER METHODS FOR RANDOM READING
        
        /// <summary>
        /// Gets event data from a file.
        /// </summary>
        /// <param name="recording"> Recording</param>
        /// <param name="stream"> Stream uuid</param>
        /// <param name="eventID"> Type ID of the event stream</param>
        List<DataEvent<T>> GetEvents<T>(int recording, Guid stream, int eventID) where T : struct;


        /// <summary>
        /// Gets timestamp data from a file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">Stream uuid</param>
        /// <param name="timeStampID">Type id of the timestamp stream</param>
        /// <returns>TimeStamp Object</returns>
        TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID);


        /// <summary>
        /// Gets timestamp data from a file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">Stream uuid</param>
        /// <param name="timeStampID">Type id of the timestamp stream</param>
        /// <param name="from">Start time [us] </param>
        /// <param name="to">Stop time [us]</param>
        /// <returns>TimeStamp Object</returns>
        TimeStamp[] GetTimeStamps(int recording, Guid stream, int timeStampID, long from, long to);


        /// <summary>
        /// Gets channel data and timestamps for a specific channel from a file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">Stream uuid</param>
        /// <param name="channelID">Type id of the timestamp stream</param>
        /// <returns>Dictionary with raw data and timestamps</returns>
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID) where T : struct;


        /// <summary>
        /// Gets channel data and timestamps for a specific channel from a file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">Stream uuid</param>
        /// <param name="channelID">Type ID of the timestamp stream</param>
        /// <param name="from">Start time [us] </param>
        /// <param name="to">Stop time [us]</param>
        /// <returns>Dictionary with raw data and timestamps</returns>
        Dictionary<long, T[]> GetChannelData<T>(int recording, Guid stream, int channelID, long from, long to) where T : struct;


        /// <summary>
        /// Gets frame data from a file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">Stream uuid</param>
        /// <param name="frameID">Type id of the timestamp stream</param>
        /// <returns>RawDataPacket with raw data and timestamps</returns>
        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID) where T : struct;


        /// <summary>
        /// Gets frame data from a file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">Stream uuid</param>
        /// <param name="frameID">Type ID of the timestamp stream</param>
        /// <param name="from">Start time [us] </param>
        /// <param name="to">Stop time [us]</param>
        /// <returns>RawDataPacket with raw data and timestamps</returns>
        RawDataPacket<T> GetFrameData<T>(int recording, Guid stream, int frameID, long from, long to) where T : struct;


        /// <summary>
        /// Gets channel data (out of a frame) and timestamps for a specific channel from a file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">Stream uuid</param>
        /// <param name="frameID">Type ID of the timestamp stream</param>
        /// <param name="frameChannelIndex">Index of the channel within a frame to fetch</param>
        /// <returns>Dictionary with raw data and timestamps</returns>
        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex) where T : struct;


        /// <summary>
        /// Gets channel data (out of a frame) and timestamps for a specific channel from a file.
        /// </summary>
        /// <param name="recording">Recording</param>
        /// <param name="stream">Stream uuid</param>
        /// <param name="frameID">Type ID of the timestamp stream</param>
        /// <param name="frameChannelIndex">Index of the channel within a frame to fetch</param>
        /// <param name="from">Start time [us] </param>
        /// <param name="to">Stop time [us]</param>
        /// <returns>Dictionary with raw data and timestamps</returns>
        Dictionary<long, T[]> GetFrameChannelData<T>(int recording, Guid stream, int frameID, int frameChannelIndex, long from, long to) where T : struct;
        
        
        /// <summary>
        /// Unlike the generic random-read methods above, this method and the three after it take a
        /// dispatchTo bound and a stopAtDispatchTo flag in addition to the from/to range. Segments,
        /// averages and events come back with int elements only, and callers needing another
        /// element type use the generic methods instead. The segment and average variants return a
        /// success flag together with their list as a tuple. They also report, through an out
        /// parameter, whether a segment with a timestamp beyond to exists. Implementations must set
        /// that out value on every path, as C# requires.
        /// </summary>
        DataTimeStamp GetDataTimeStamp(int recording, Guid stream, int timeStampID, long from, long to, long dispatchTo, bool stopAtDispatchTo);


        (bool result, List<DataSegment<int>> dataSegments) GetDataSegment(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits);


        (bool result, List<DataAverage<int>> dataAverage) GetDataAverage(int recording, Guid stream, int segmentID, long from, long to, long dispatchTo, bool stopAtDispatchTo, out bool segmentWithTimestampLargerThanToExits);


        /// <summary>
        /// Returns a plain list with no separate success flag, unlike the segment and average
        /// variants above. Callers therefore cannot tell a failed read from an empty one by the
        /// return type alone.
        /// </summary>
        List<DataEvent<int>> GetDataEvents(int recording, Guid stream, int eventID, long from, long to, long dispatchTo, bool stopAtDispatchTo);

        #endregion
    }
}
