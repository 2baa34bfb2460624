/*
 * Writes a file through TestFile and reads each kind of data back through the Reader's public
 * calls: headers, analog channels, frames, events, timestamps, segments and averages. Data is read
 * whole, in time windows, and by positioning followed by sequential reads. Expected values are
 * traced from TestFile.WriteAll, where analog samples equal the time divided by 100 and frames
 * carry k, k+10, k+20 and k+30. Events, segments, averages and timestamps sit at fixed multiples
 * of k. One test checks a RecordingHeader built in memory, without a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Branelor.DataStream;
using Xunit;

namespace Branelor.RawDataFileIO.Tests
{
    // writes each kind of data and reads it back through the public read calls
    public class ReadWriteTests
    {
        /// <summary>
        /// Ascending ints starting at from, used as expected sample arrays.
        /// </summary>
        private static int[] Range(int from, int count)
        {
            return Enumerable.Range(from, count).ToArray();
        }

        [Fact]
        public void WrittenFileReadsBackBothRecordings()
        {
            using (TestFile file = new TestFile())
            {
                // Recording 1 holds one chunk per channel at time 0, so each channel reads back as
                // a single run keyed 0.
                Assert.Equal(new List<int> { 1, 2 }, file.Reader.Recordings);
                Assert.Equal(new[] { 7, 8 }, file.Reader.GetChannelData<int>(1, TestFile.Analog, 1)[0]);
                Assert.Equal(new[] { 9 }, file.Reader.GetChannelData<int>(1, TestFile.Analog, 2)[0]);
                RecordingHeader hdr = file.Reader.RecordingHdr[2];
                // Counts of analog, frame, event, segment and timestamp streams; the cutout and
                // average streams both count as segment streams.
                Assert.Equal(new[] { 1, 1, 1, 2, 1 }, new[] { hdr.AnalogStreams.Count, hdr.FrameStreams.Count, hdr.EventStreams.Count, hdr.SegmentStreams.Count, hdr.TimeStampStreams.Count });
                // 12 chunks of 10 samples give 120 for channel 1.
                Assert.Equal(120, hdr.GetSize(TestFile.Analog, 1));
                // The duration is the value FinishRecording was given.
                Assert.Equal(TestFile.Duration, hdr.Duration);
            }
        }

        [Fact]
        public void RecordingHeaderDescribesItsStreams()
        {
            // Built in memory and never written, so these checks cover RecordingHeader alone.
            RecordingHeader hdr = TestFile.Recording(2);
            Assert.Equal(enStreamType.Analog, hdr.GetStreamType(TestFile.Analog));
            Assert.Equal(enStreamType.Frame, hdr.GetStreamType(TestFile.Frames));
            Assert.Equal(enStreamType.Event, hdr.GetStreamType(TestFile.Events));
            // The averages stream reports Segment like the cutout stream; only its sub type sets
            // it apart.
            Assert.Equal(enStreamType.Segment, hdr.GetStreamType(TestFile.Averages));
            Assert.Equal(enStreamType.TimeStamp, hdr.GetStreamType(TestFile.Stamps));
            // An id that was added to no stream gives None.
            Assert.Equal(enStreamType.None, hdr.GetStreamType(Guid.NewGuid()));

            // A size set on entity 2 reads back. Entity 1 exists but was never set and reads 0,
            // while entity 9 does not exist and reads -1.
            hdr.SetSize(TestFile.Events, 2, 42);
            Assert.Equal(42, hdr.GetSize(TestFile.Events, 2));
            Assert.Equal(0, hdr.GetSize(TestFile.Events, 1));
            Assert.Equal(-1, hdr.GetSize(TestFile.Events, 9));

            // Only segment entity 1 was added, and an unknown stream contains no entity.
            Assert.True(hdr.ContainsEntity(TestFile.Segments, 1));
            Assert.False(hdr.ContainsEntity(TestFile.Segments, 2));
            Assert.False(hdr.ContainsEntity(Guid.NewGuid(), 1));
        }

        [Fact]
        public void FileOpenReadsTheHeaders()
        {
            using (TestFile file = new TestFile())
            {
                Reader reader = file.Reader;
                // File header fields as TestFile wrote them; the comment holds a comma and an
                // equals sign that must survive the round trip.
                Assert.Equal("MEA 60", reader.FileHdr.MeaName);
                Assert.Equal("Tests", reader.FileHdr.ProgramName);
                Assert.Equal("a comment, gain=2", reader.FileHdr.Comment);
                // TestFile sets no tick unit, so SECOND with exponent -6 is supplied outside the
                // test.
                Assert.Equal(enUnit.SECOND, reader.FileHdr.TickUnit.Type);
                Assert.Equal(-6, reader.FileHdr.TickUnit.Exponent);

                RecordingHeader hdr = reader.RecordingHdr[2];
                Assert.Equal("Recording 2", hdr.Label);
                Assert.Equal("Cutouts", hdr.SegmentStreams[TestFile.Segments].Label);
                Assert.Equal(enSegmentSubType.INTEGER_WITH_PREPEND, hdr.SegmentStreams[TestFile.Averages].DataSubType);
                // Every value checked here is set by TestFile.Channel.
                InfoChannel channel = hdr.AnalogStreams[TestFile.Analog].Entities.GetItem(2);
                Assert.Equal("El 2", channel.Label);
                Assert.Equal(100, channel.Tick);
                Assert.Equal(enUnit.VOLT, channel.Unit.Type);
                Assert.Equal(-9, channel.Unit.Exponent);
                Assert.Equal(59605, channel.ConversionFactor);
                Assert.Equal("Butterworth", channel.HighPassFilterType);
                Assert.Equal(2, channel.HighPassFilterOrder);
                Assert.Equal(0.1m, channel.HighPassFilterCutOffFrequency);

                InfoFrame frame = hdr.FrameStreams[TestFile.Frames].Entities.GetItem(1);
                // Sensor factors are x*10+y, so 32 at (3,2) and 23 at (2,3) also show that x and y
                // are not swapped.
                Assert.Equal(3, frame.Frame.Bottom);
                Assert.Equal(32, frame.GetSensorConversionFactor(3, 2));
                Assert.Equal(23, frame.GetSensorConversionFactor(2, 3));

                InfoSegment segment = hdr.SegmentStreams[TestFile.Segments].Entities.GetItem(1);
                // The pre and post intervals and both source channels of segment entity 1.
                Assert.Equal(1, segment.PreInterval);
                Assert.Equal(2, segment.PostInterval);
                Assert.Equal(new[] { 1, 2 }, segment.SourceChannels.Keys);
                // Event entity 2 has channel 2 as its only source.
                Assert.Equal("El 2", hdr.EventStreams[TestFile.Events].Entities.GetItem(2).SourceChannels[2].Label);

                // After FileClose the reader reports no open file.
                reader.FileClose();
                Assert.False(reader.IsFileOpen);
            }
        }

        [Fact]
        public void GetFileInfoIdentifiesTheFile()
        {
            using (TestFile file = new TestFile())
            {
                // A fresh Reader reads the file id without FileOpen; the expected format version
                // is 18.
                InfoFile info = new Reader().GetFileInfo(file.Path);
                Assert.Equal(DataIO.Magic, info.Magic);
                Assert.Equal(18, info.FileVersion);

                // the file open for reading stays readable, also after a file that is not in the format
                string foreign = file.Path + ".foreign";
                File.WriteAllText(foreign, "Name=no raw data file");
                // GetFileInfo on the reader that already has the file open, then on a foreign
                // file, which throws. The open file must still give its samples afterwards.
                Assert.Equal(18, file.Reader.GetFileInfo(file.Path).FileVersion);
                Assert.Throws<ExcFileIO>(() => file.Reader.GetFileInfo(foreign));
                File.Delete(foreign);
                Assert.Equal(new[] { 7, 8 }, file.Reader.GetChannelData<int>(1, TestFile.Analog, 1)[0]);
            }
        }

        [Fact]
        public void GetChannelDataReadsSamplesWholeInAWindowAndForSeveralChannels()
        {
            using (TestFile file = new TestFile())
            {
                Dictionary<long, int[]> whole = file.Reader.GetChannelData<int>(2, TestFile.Analog, 1);
                // Channel 1 has no gaps, so its 120 samples come back as one run starting at 0.
                Assert.Equal(Range(0, 120), Assert.Single(whole, run => run.Key == 0).Value);

                // With a tick of 100, 1550 falls in sample 15 and 3250 in sample 32. The run
                // starts at sample 15, keyed 1500, and stops before 32, giving 17 samples, 15..31.
                Dictionary<long, int[]> window = file.Reader.GetChannelData<int>(2, TestFile.Analog, 1, 1550, 3250);
                Assert.Equal(Range(15, 17), Assert.Single(window, run => run.Key == 1500).Value);

                // For 1550 to 6250, channel 1 gives samples 15..61 (47 of them). Channel 2 gives
                // 15..19 from its 1000 chunk, keyed 1500, and 50..61 from the run after the gap,
                // keyed 5000.
                Dictionary<int, Dictionary<long, int[]>> channels = file.Reader.GetChannelData<int>(2, TestFile.Analog, new[] { 1, 2 }, 1550, 6250);
                Assert.Equal(Range(15, 47), channels[1][1500]);
                Assert.Equal(Range(15, 5), channels[2][1500]);
                Assert.Equal(Range(50, 12), channels[2][5000]);

                // a window that ends where the chunk after a gap starts holds no sample
                Assert.Empty(file.Reader.GetChannelData<int>(2, TestFile.Analog, 2, 2000, 5000));
                // The multi-channel call still returns an entry for channel 2, but it holds no
                // runs.
                Assert.Empty(file.Reader.GetChannelData<int>(2, TestFile.Analog, new[] { 2 }, 2000, 5000)[2]);
            }
        }

        [Fact]
        public void FramesReadBackWholeAndByChannel()
        {
            using (TestFile file = new TestFile())
            {
                // Five frames were written, for k from 0 to 4; From and To are the times of the
                // first and last frame.
                RawDataPacket<int> packet = file.Reader.GetFrameData<int>(2, TestFile.Frames, 1);
                Assert.Equal(0, packet.From);
                Assert.Equal(4000, packet.To);
                Assert.Equal(5, packet.Data.Count);
                Assert.Equal(3000, packet.Data[3].TimeStamp);
                // Frame 3 holds k, k+10, k+20 and k+30 for k = 3.
                Assert.Equal(new[] { 3, 13, 23, 33 }, packet.Data[3].Data);

                // Sensor channel 2 picks the third value of each frame, k+20, so the five frames
                // give 20..24 as one run from 0.
                Dictionary<long, int[]> sensor = file.Reader.GetFrameChannelData<int>(2, TestFile.Frames, 1, 2);
                Assert.Equal(0, sensor.Keys.First());
                Assert.Equal(Range(20, 5), sensor.Values.SelectMany(values => values));
                Assert.Equal(Range(20, 5), Assert.Single(sensor).Value);
                // The window from 1000 to 3000 takes the frames at 1000 and 2000 but not the one
                // at 3000.
                Assert.Equal(Range(21, 2), Assert.Single(file.Reader.GetFrameChannelData<int>(2, TestFile.Frames, 1, 2, 1000, 3000), run => run.Key == 1000).Value);
                // A window past the last frame gives no run.
                Assert.Empty(file.Reader.GetFrameChannelData<int>(2, TestFile.Frames, 1, 2, 50000, 60000));
            }
            // This callback writes the header but no data, so the frame stream exists but is
            // empty.
            using (TestFile file = new TestFile((writer, hdr) => writer.WriteRecordingHdr(hdr)))
            {
                Assert.Empty(file.Reader.GetFrameData<int>(2, TestFile.Frames, 1).Data);
            }
        }

        [Fact]
        public void EventsReadBackWholeAndInAWindow()
        {
            using (TestFile file = new TestFile())
            {
                // Entity 1 has one event per odd k at k*1000+500, each lasting 100 and holding k.
                List<DataEvent<int>> events = file.Reader.GetEvents<int>(2, TestFile.Events, 1);
                Assert.Equal(new long[] { 1500, 3500, 5500, 7500, 9500, 11500 }, events.Select(e => e.TimeStamp));
                Assert.All(events, e => Assert.Equal(100, e.Duration));
                Assert.Equal(new[] { 3 }, events[1].Data);
                // Only the final event is marked Last.
                Assert.Equal(new[] { false, false, false, false, false, true }, events.Select(e => e.Last));

                // The window from 2000 to 8000 keeps the events at 3500, 5500 and 7500.
                List<DataEvent<int>> window = file.Reader.GetDataEvents(2, TestFile.Events, 1, 2000, 8000, TestFile.Duration, false);
                Assert.Equal(new long[] { 3500, 5500, 7500 }, window.Select(e => e.TimeStamp));

                Dictionary<int, List<DataEvent<int>>> all = file.Reader.GetAllDataEvents(2, TestFile.Events, new List<int> { 1, 2 }, 0, TestFile.Duration, TestFile.Duration, false);
                Assert.Equal(6, all[1].Count);
                // Entity 2 has events for k = 3, 7 and 11, holding -k; the second one is for k =
                // 7, so it holds -7.
                Assert.Equal(new long[] { 3000, 7000, 11000 }, all[2].Select(e => e.TimeStamp));
                Assert.Equal(new[] { -7 }, all[2][1].Data);
            }
        }

        [Fact]
        public void TimeStampsReadBackWholeAndInAWindow()
        {
            using (TestFile file = new TestFile())
            {
                // Each timestamp chunk, one per k divisible by 3, adds k*1000+100 and k*1000+2000,
                // both tagged k.
                TimeStamp[] whole = file.Reader.GetTimeStamps(2, TestFile.Stamps, 1);
                Assert.Equal(new long[] { 100, 2000, 3100, 5000, 6100, 8000, 9100, 11000 }, whole.Select(t => t.Timestamp));
                Assert.Equal(new[] { 0, 0, 3, 3, 6, 6, 9, 9 }, whole.Select(t => t.Tag));

                // Only stamps inside the window count: 3100, 5000 and 6100, while 8000 lies past
                // 7000.
                TimeStamp[] window = file.Reader.GetTimeStamps(2, TestFile.Stamps, 1, 3000, 7000);
                Assert.Equal(new long[] { 3100, 5000, 6100 }, window.Select(t => t.Timestamp));
                // From 1000, the stamp at 100 is dropped even though its chunk spans 0 to 3000.
                // From 1000 to 2500 only 2000 remains, and GetDataTimeStamp returns the same.
                Assert.Equal(new long[] { 2000, 3100, 5000, 6100 }, file.Reader.GetTimeStamps(2, TestFile.Stamps, 1, 1000, 7000).Select(t => t.Timestamp));
                Assert.Equal(new long[] { 2000 }, file.Reader.GetTimeStamps(2, TestFile.Stamps, 1, 1000, 2500).Select(t => t.Timestamp));
                Assert.Equal(new long[] { 2000 }, file.Reader.GetDataTimeStamp(2, TestFile.Stamps, 1, 1000, 2500, TestFile.Duration, false).TimeStamps.Select(t => t.Timestamp));

                DataTimeStamp data = file.Reader.GetDataTimeStamp(2, TestFile.Stamps, 1, 3000, 7000, TestFile.Duration, false);
                Assert.Equal(new long[] { 3100, 5000, 6100 }, data.TimeStamps.Select(t => t.Timestamp));
                // From and To echo the window, not the bounds of the chunks read, and Last is not
                // set for this window.
                Assert.Equal(3000, data.From);
                Assert.Equal(7000, data.To);
                Assert.False(data.Last);
            }
        }

        [Fact]
        public void SegmentsReadInAWindowForwardAndBackward()
        {
            using (TestFile file = new TestFile())
            {
                Reader reader = file.Reader;
                (bool result, List<DataSegment<int>> segments) = reader.GetDataSegment(2, TestFile.Segments, 1, 2000, 8000, TestFile.Duration, false, out bool _);
                // With the stop flag off the call reports no stop. The segments at 3000, 5000 and
                // 7000 lie in the window, tagged k % 4.
                Assert.False(result);
                Assert.Equal(new long[] { 3000, 5000, 7000 }, segments.Select(s => s.TimeStamp));
                Assert.Equal(new[] { 3, 1, 3 }, segments.Select(s => s.Tag));
                // The segment at 5000 holds channel 1 from 4900 (49..51) and channel 2 from 5000
                // (50..52).
                Assert.Equal(Range(49, 3), segments[1].Segments[1]);
                Assert.Equal(Range(50, 3), segments[1].Segments[2]);

                // Positioned at 5000 going forward, two reads give 5000 and 7000. Positioned going
                // backward, the two segments before 5000 come back, listed as 1000 then 3000.
                Assert.True(reader.SetReaderPosition(2, TestFile.Segments, 1, 5000, true));
                Assert.Equal(new long[] { 5000, 7000 }, reader.ReadSegments<int>(TestFile.Segments, 1, sizeof(int), 2, true).Select(s => s.TimeStamp));
                Assert.True(reader.SetReaderPosition(2, TestFile.Segments, 1, 5000, false));
                Assert.Equal(new long[] { 1000, 3000 }, reader.ReadSegments<int>(TestFile.Segments, 1, sizeof(int), 2, false).Select(s => s.TimeStamp));
            }
        }

        [Fact]
        public void AveragesReadInAWindowAndInSequence()
        {
            using (TestFile file = new TestFile())
            {
                Reader reader = file.Reader;
                (bool _, List<DataAverage<int>> averages) = reader.GetDataAverage(2, TestFile.Averages, 1, 2000, 8000, TestFile.Duration, false, out bool later);
                // Averages start at 0, 3000, 6000 and 9000. The window from 2000 to 8000 returns
                // those starting at 3000 and 6000, and later is true, with the average from 9000
                // beyond the window.
                Assert.True(later);
                Assert.Equal(new long[] { 3000, 6000 }, averages.Select(a => a.From));
                // The second average was written for k = 6: it runs from 6000 to 9000, has k+1 = 7
                // samples, a mean of 60..62 and a variance of 1 each.
                Assert.Equal(9000, averages[1].To);
                Assert.Equal(7, averages[1].Samples);
                Assert.Equal(Range(60, 3), averages[1].Mean);
                Assert.Equal(new[] { 1, 1, 1 }, averages[1].Variance);

                Assert.True(reader.SetReaderPosition(2, TestFile.Averages, 1, 0));
                // Asking for 10 from position 0 gives only the four that were written, with the
                // last one marked Last.
                List<DataAverage<int>> sequence = reader.ReadAverages<int>(TestFile.Averages, 1, sizeof(int), 10, true);
                Assert.Equal(new long[] { 0, 3000, 6000, 9000 }, sequence.Select(a => a.From));
                Assert.True(sequence.Last().Last);
            }
        }

        [Fact]
        public void ReadNextGivesTheChunkAtTheReaderPosition()
        {
            using (TestFile file = new TestFile())
            {
                Reader reader = file.Reader;
                // 5550 lies in the chunk at 5000, which holds 50..59; the next read moves on to
                // the chunk at 6000.
                Assert.True(reader.SetReaderPosition(2, TestFile.Analog, 1, 5550));
                DataChunk<int> chunk = reader.ReadNextAnalog<int>(TestFile.Analog, 1, sizeof(int));
                Assert.Equal(5000, chunk.TimeStamp);
                Assert.Equal(Range(50, 10), chunk.Data);
                Assert.Equal(6000, reader.ReadNextAnalog<int>(TestFile.Analog, 1, sizeof(int)).TimeStamp);

                Assert.True(reader.SetReaderPosition(2, TestFile.Frames, 1, 2000));
                // The frame at 2000 holds 2, 12, 22 and 32, that is k = 2 and its offsets.
                Assert.Equal(new[] { 2, 12, 22, 32 }, reader.ReadNextFrame<int>(TestFile.Frames, 1, sizeof(int)).Data);

                Assert.True(reader.SetReaderPosition(2, TestFile.Events, 1, 2000));
                // No event starts at 2000, so the next one, at 3500, is returned.
                DataEvent<int> evt = reader.ReadNextEvent<int>(TestFile.Events, 1, sizeof(int));
                Assert.Equal(3500, evt.TimeStamp);
                Assert.Equal(100, evt.Duration);

                Assert.True(reader.SetReaderPosition(2, TestFile.Stamps, 1, 4000));
                // 4000 falls in the timestamp chunk from 3000 to 6000, which holds 3100 and 5000.
                DataTimeStamp stamps = reader.ReadNextTimeStamp(TestFile.Stamps, 1);
                Assert.Equal(new long[] { 3000, 6000 }, new[] { stamps.From, stamps.To });
                Assert.Equal(new long[] { 3100, 5000 }, stamps.TimeStamps.Select(t => t.Timestamp));
            }
        }
    }
}
