using System;
using System.Collections.Generic;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    /// <summary>
    /// Write-side counterpart of IRawDataReader, with one write method per kind of data the reader
    /// reads back: analog, frame, segment, event, timestamp and average. The generic writes take
    /// typeSize explicitly next to T, as the generic reads do. Readers are then expected to pass a
    /// matching typeSize for the same stream and id.
    /// </summary>
    public interface IWriter
    {
        /// <summary>
        /// Opens the given filename as a new file
        /// </summary>
        /// <param name="fileName"></param>
        void Open(string fileName);

        /// <summary>
        /// Closes the currently open file
        /// </summary>
        void Close();

        /// <summary>
        /// Writes the given file header to the open file
        /// </summary>
        /// <param name="hdr"></param>
        void WriteFileHdr(FileHeader hdr);

        /// <summary>
        /// Writes the given recording header to the open file
        /// </summary>
        /// <param name="hdr"></param>
        void WriteRecordingHdr(RecordingHeader hdr);

        /// <summary>
        /// Finish the current recording with given overall duration
        /// </summary>
        /// <param name="duration"></param>
        void FinishRecording(long duration);

        /// <summary>
        /// Writes a given array of analog values
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="stream"></param>
        /// <param name="id"></param>
        /// <param name="timeStamp"></param>
        /// <param name="data"></param>
        /// <param name="typeSize"></param>
        void WriteAnalog<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct;

        /// <summary>
        /// Takes exactly the same parameters as WriteAnalog, so swapping the two calls still
        /// compiles. The method name alone decides which kind of data is written.
        /// </summary>
        void WriteFrame<T>(Guid stream, int id, long timeStamp, T[] data, int typeSize) where T : struct;

        /// <summary>
        /// Segment data is passed as a dictionary of int keys to arrays rather than as one array.
        /// It also carries an int tag that no other write method has.
        /// </summary>
        void WriteSegment<T>(Guid stream, int id, long timeStamp, Dictionary<int, T[]> data, int typeSize, int tag) where T : struct;

        /// <summary>
        /// The only write method that takes a duration next to its timestamp. It matches the reader
        /// side, where events are a distinct DataEvent type.
        /// </summary>
        void WriteEvent<T>(Guid stream, int id, long timeStamp, long duration, T[] data, int typeSize) where T : struct;


        /// <summary>
        /// Not generic, and it takes a from/to range instead of a single timestamp. This mirrors
        /// GetTimeStamps, which also works on from/to ranges.
        /// </summary>
        void WriteTimeStamp(Guid stream, int id, long from, long to, TimeStamp[] data);


        /// <summary>
        /// Takes both mean and stddev arrays plus a sample count over a from/to range, instead of
        /// one data array at one timestamp. These are the values ReadNextAverage and ReadAverages
        /// return as DataAverage.
        /// </summary>
        void WriteAverage<T>(Guid stream, int id, long from, long to, T[] mean, T[] stddev, int samples, int typeSize) where T : struct;
    }
}
