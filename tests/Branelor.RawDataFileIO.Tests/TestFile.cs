/*
 * Builds a two-recording file for the tests. The constructor writes a file header and recording 1,
 * with one short chunk per analog channel, then recording 2 through a callback that defaults to
 * WriteAll. Each recording ends with FinishRecording, after which the Writer is closed and a
 * Reader opens the result. Recording builds the headers and WriteAll the data, so the tests'
 * expected values follow from their loops. Dispose closes the reader if it is still open and
 * deletes the temp file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO.Tests
{
    // writes a small file with Writer, opens it with Reader and removes it after
    public sealed class TestFile : IDisposable
    {
        /// <summary>
        /// Fixed stream ids shared by the headers, the writes and the tests' reads.
        /// </summary>
        public static readonly Guid Analog = new Guid("00000000-0000-0000-0000-00000000000a");
        public static readonly Guid Frames = new Guid("00000000-0000-0000-0000-00000000000f");
        public static readonly Guid Events = new Guid("00000000-0000-0000-0000-00000000000e");
        public static readonly Guid Segments = new Guid("00000000-0000-0000-0000-000000000005");
        public static readonly Guid Averages = new Guid("00000000-0000-0000-0000-00000000000b");
        public static readonly Guid Stamps = new Guid("00000000-0000-0000-0000-000000000007");
        /// <summary>
        /// Passed to FinishRecording, and used by tests as a stop point past all data; the last
        /// chunk written starts at 11000.
        /// </summary>
        public const long Duration = 100000;

        /// <summary>
        /// The callback replaces WriteAll for recording 2 and receives its header, which it must
        /// write itself, as the default does.
        /// </summary>
        public TestFile(Action<Writer, RecordingHeader> write = null)
        {
            this.Path = System.IO.Path.GetTempFileName();
            Writer writer = new Writer();
            // Calls go in this order: file header, then for each recording its header, its data
            // and FinishRecording, and finally Close.
            writer.Open(this.Path);
            writer.WriteFileHdr(new FileHeader { MeaName = "MEA 60", ProgramName = "Tests", Comment = "a comment, gain=2" });
            RecordingHeader first = Recording(1);
            writer.WriteRecordingHdr(first);
            // Recording 1 gets only 7 and 8 on channel 1 and 9 on channel 2, all at time 0.
            writer.WriteAnalog(Analog, 1, 0, new[] { 7, 8 }, sizeof(int));
            writer.WriteAnalog(Analog, 2, 0, new[] { 9 }, sizeof(int));
            writer.FinishRecording(Duration);
            RecordingHeader second = Recording(2);
            (write ?? WriteAll)(writer, second);
            writer.FinishRecording(Duration);
            writer.Close();
            // The file is complete before the Reader opens it, so every test starts with an open
            // reader.
            this.Reader = new Reader();
            this.Reader.FileOpen(this.Path);
        }

        public string Path { get; private set; }

        public Reader Reader { get; private set; }

        public static InfoChannel Channel(int id)
        {
            // Identical for every channel apart from ID and label; the header tests compare these
            // values.
            return new InfoChannel { ID = id, Label = "El " + id, Tick = 100, ConversionFactor = 59605, Unit = new Unit(enUnit.VOLT, -9), HighPassFilterType = "Butterworth", HighPassFilterOrder = 2, HighPassFilterCutOffFrequency = 0.1m };
        }

        // recording with two analog channels, and in recording 2 every other kind of stream
        public static RecordingHeader Recording(int id)
        {
            // Both recordings use the same analog stream id with channels 1 and 2.
            RecordingHeader hdr = new RecordingHeader { RecordingID = id, Label = "Recording " + id };
            hdr.AddAnalogStream(Analog, Guid.Empty, enAnalogSubType.INTEGER, "Analog");
            hdr.AddAnalogStreamChannel(Analog, Channel(1));
            hdr.AddAnalogStreamChannel(Analog, Channel(2));
            // Recording 1 ends here, with only the analog stream.
            if (id == 1)
                return hdr;
            InfoFrame frame = new InfoFrame { ID = 1, Tick = 1000, ReferenceFrame = new Frame(1, 1, 4, 4), Frame = new Frame(2, 2, 3, 3) };
            // Each selected sensor gets the factor x*10+y, e.g. 32 at (3,2).
            foreach (Location sensor in frame.GetSelectedSensors())
                frame.SetSensorConversionFactor(sensor.X, sensor.Y, sensor.X * 10 + sensor.Y);
            hdr.AddFrameStream(Frames, Analog, enFrameSubType.LONG, "Frames");
            hdr.AddFrameStreamEntity(Frames, frame);
            hdr.AddEventStream(Events, Analog, enEventSubType.INTEGER, "Events");
            // Event entity n takes channel n as its only source.
            for (int eventID = 1; eventID <= 2; eventID++)
            {
                InfoEvent evt = new InfoEvent { ID = eventID };
                evt.SourceChannels.Add(eventID, Channel(eventID));
                hdr.AddEventStreamEntity(Events, evt);
            }
            InfoSegment segment = new InfoSegment { ID = 1, PreInterval = 1, PostInterval = 2 };
            segment.SourceChannels.Add(1, Channel(1));
            segment.SourceChannels.Add(2, Channel(2));
            hdr.AddSegmentStream(Segments, Analog, enSegmentSubType.INTEGER, "Cutouts");
            hdr.AddSegmentStreamEntity(Segments, segment);
            // The same segment entity goes into both the cutout and the averages stream, so both
            // report intervals 1 and 2.
            hdr.AddSegmentStream(Averages, Analog, enSegmentSubType.INTEGER_WITH_PREPEND, "Averages");
            hdr.AddSegmentStreamEntity(Averages, segment);
            InfoTimeStamp stamp = new InfoTimeStamp { ID = 1 };
            stamp.SourceChannels.Add(1, Channel(1));
            hdr.AddTimeStampStream(Stamps, Analog, enTimeStampSubType.LONG, "Stamps");
            hdr.AddTimeStampStreamEntity(Stamps, stamp);
            return hdr;
        }

        // samples of channel 1 are t / 100 in 12 chunks of 10; channel 2 starts at 1000 and has a gap from 2000 to 5000
        public static void WriteAll(Writer writer, RecordingHeader hdr)
        {
            writer.WriteRecordingHdr(hdr);
            // t = k*1000 for k from 0 to 11. With a tick of 100 each 10-sample chunk spans exactly
            // 1000, so channel 1 has no gaps.
            for (int k = 0; k < 12; k++)
            {
                long t = k * 1000;
                writer.WriteAnalog(Analog, 1, t, Samples(t, 10), sizeof(int));
                if (k == 1 || k >= 5)
                    writer.WriteAnalog(Analog, 2, t, Samples(t, 10), sizeof(int));
                // Frames are written only for k from 0 to 4.
                if (k < 5)
                    writer.WriteFrame(Frames, 1, t, new[] { k, k + 10, k + 20, k + 30 }, sizeof(int));
                // Odd k: event 1 at t+500 lasting 100, and a segment at t tagged k % 4, whose
                // channel 1 cutout starts 100 earlier.
                if (k % 2 == 1)
                {
                    writer.WriteEvent(Events, 1, t + 500, 100, new[] { k }, sizeof(int));
                    writer.WriteSegment(Segments, 1, t, new Dictionary<int, int[]> { { 1, Samples(t - 100, 3) }, { 2, Samples(t, 3) } }, sizeof(int), k % 4);
                }
                // k = 3, 7 and 11: event 2 at t with duration 0 and data -k.
                if (k % 4 == 3)
                    writer.WriteEvent(Events, 2, t, 0, new[] { -k }, sizeof(int));
                // k = 0, 3, 6 and 9: an average over t to t+3000 of k+1 samples, and a timestamp
                // chunk over the same span with two stamps tagged k.
                if (k % 3 == 0)
                {
                    writer.WriteAverage(Averages, 1, t, t + 3000, Samples(t, 3), new[] { 1, 1, 1 }, k + 1, sizeof(int));
                    writer.WriteTimeStamp(Stamps, 1, t, t + 3000, new[] { new TimeStamp(t + 100, k), new TimeStamp(t + 2000, k) });
                }
            }
        }

        private static int[] Samples(long from, int count)
        {
            // Each value is from / 100 with integer division, plus i; for from 4900 and count 3
            // this gives 49, 50 and 51.
            int[] samples = new int[count];
            for (int i = 0; i < count; i++)
                samples[i] = (int)(from / 100) + i;
            return samples;
        }

        public void Dispose()
        {
            // Some tests close the reader themselves, so it is closed only if still open, before
            // the temp file is deleted.
            if (this.Reader.IsFileOpen)
                this.Reader.FileClose();
            File.Delete(this.Path);
        }
    }
}
