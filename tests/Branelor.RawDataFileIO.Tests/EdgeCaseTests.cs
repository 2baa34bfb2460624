/*
 * Checks the Reader on unusual data and input. The cases cover a gap that splits a channel into
 * runs, and positioning before, inside and past a channel's chunks. They also cover windows cut
 * short by a stop point, segment reads filtered by tag, labels longer than their field, and files
 * that are missing, foreign, truncated or hold a bad size. The rest pass ids or windows that match
 * nothing. Each test builds its file through TestFile, so every expected timestamp and sample
 * follows from TestFile.WriteAll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Branelor.DataStream;
using Xunit;

namespace Branelor.RawDataFileIO.Tests
{
    // positioning, windows, label clipping and the error paths
    public class EdgeCaseTests
    {
        [Fact]
        public void GapBetweenChunksStartsANewRun()
        {
            using (TestFile file = new TestFile())
            {
                // Channel 2 of recording 2 has one chunk at 1000 and then chunks from 5000 on. The
                // result maps each run's start time to its samples, so the 1000 chunk (10..19)
                // stands alone. The seven chunks from 5000 to 11000 join into one run of 70
                // samples, 50..119.
                Dictionary<long, int[]> runs = file.Reader.GetChannelData<int>(2, TestFile.Analog, 2);
                Assert.Equal(new long[] { 1000, 5000 }, runs.Keys);
                Assert.Equal(Enumerable.Range(10, 10), runs[1000]);
                Assert.Equal(Enumerable.Range(50, 70), runs[5000]);
            }
        }

        [Fact]
        public void SetReaderPositionFindsChunksPastTheIndexAndBeforeTheFirst()
        {
            using (TestFile file = new TestFile())
            {
                Reader reader = file.Reader;
                // With a tick of 100, a chunk of 10 samples spans 1000. 11050 falls inside the
                // chunk at 11000, the channel's final one, which is why Last is set.
                Assert.True(reader.SetReaderPosition(2, TestFile.Analog, 1, 11050));
                DataChunk<int> chunk = reader.ReadNextAnalog<int>(TestFile.Analog, 1, sizeof(int));
                Assert.Equal(11000, chunk.TimeStamp);
                Assert.True(chunk.Last);

                // 500 lies before channel 2's first chunk, yet positioning succeeds and the next
                // read gives that first chunk at 1000.
                Assert.True(reader.SetReaderPosition(2, TestFile.Analog, 2, 500));
                Assert.Equal(1000, reader.ReadNextAnalog<int>(TestFile.Analog, 2, sizeof(int)).TimeStamp);

                // 50000 is past every chunk: positioning fails and the following read returns null
                // instead of a chunk.
                Assert.False(reader.SetReaderPosition(2, TestFile.Analog, 1, 50000));
                Assert.Null(reader.ReadNextAnalog<int>(TestFile.Analog, 1, sizeof(int)));
            }
        }

        [Fact]
        public void StopAtDispatchToEndsTheWindowAndMarksTheLastItem()
        {
            using (TestFile file = new TestFile())
            {
                Reader reader = file.Reader;
                // The window runs from 2000 to 8000, but with the flag set the 6000 argument acts
                // as a stop point. 7500 is dropped, and 5500, the last event before the stop, is
                // marked Last.
                List<DataEvent<int>> events = reader.GetDataEvents(2, TestFile.Events, 1, 2000, 8000, 6000, true);
                Assert.Equal(new long[] { 3500, 5500 }, events.Select(e => e.TimeStamp));
                Assert.True(events.Last().Last);

                (bool stopped, List<DataSegment<int>> segments) = reader.GetDataSegment(2, TestFile.Segments, 1, 2000, 8000, 6000, true, out bool later);
                // Segments at 3000 and 5000 lie before the stop point 6000. The call reports that
                // it stopped, and later stays false even though a segment at 7000 exists.
                Assert.True(stopped);
                Assert.False(later);
                Assert.Equal(new long[] { 3000, 5000 }, segments.Select(s => s.TimeStamp));
                Assert.True(segments.Last().Last);

                (stopped, segments) = reader.GetDataSegment(2, TestFile.Segments, 1, 2000, 6000, 8000, true, out later);
                // Here the window ends at 6000, before the stop point 8000. The call reports no
                // stop, later is true with the 7000 segment beyond the window, and the final
                // segment returned is not marked Last.
                Assert.False(stopped);
                Assert.True(later);
                Assert.False(segments.Last().Last);
            }
        }

        [Fact]
        public void ReadNextSegmentWithAUnitSkipsOtherTags()
        {
            using (TestFile file = new TestFile())
            {
                Reader reader = file.Reader;
                Assert.True(reader.SetReaderPosition(2, TestFile.Segments, 1, 0));
                // Tags are k % 4 for the odd k in WriteAll, so 1000, 5000 and 9000 carry tag 1 and
                // 3000, 7000 and 11000 carry tag 3. Reading with tag 1 steps over the others, and
                // 9000, the last tag-1 segment, is marked Last.
                List<DataSegment<int>> segments = Enumerable.Range(0, 3).Select(i => reader.ReadNextSegment<int>(TestFile.Segments, 1, 1, sizeof(int))).ToList();
                Assert.Equal(new long[] { 1000, 5000, 9000 }, segments.Select(s => s.TimeStamp));
                Assert.All(segments, s => Assert.Equal(1, s.Tag));
                Assert.Equal(new[] { false, false, true }, segments.Select(s => s.Last));
            }
        }

        [Fact]
        public void LabelLongerThanItsFieldIsClipped()
        {
            string label = new string('x', 150) + new string('y', 150);
            // The callback writes only the header, so recording 2 holds no data. The 300-character
            // label reads back as its first 192 characters: 150 x's followed by 42 y's.
            using (TestFile file = new TestFile((writer, hdr) => { hdr.Label = label; writer.WriteRecordingHdr(hdr); }))
            {
                Assert.Equal(label.Substring(0, 192), file.Reader.RecordingHdr[2].Label);
            }
        }

        [Fact]
        public void FileOpenOfAMissingForeignOrCutFileThrows()
        {
            using (TestFile file = new TestFile())
            {
                // Closing here is fine because TestFile.Dispose closes the reader only while
                // IsFileOpen is true.
                file.Reader.FileClose();
                string path = file.Path + ".broken";
                // The .broken path does not exist yet, so this is the missing-file case.
                Assert.Throws<ExcFileIO>(() => new Reader().FileOpen(path));
                try
                {
                    File.WriteAllText(path, "Name=no raw data file");
                    // A text file that is not in the format must throw as well.
                    Assert.Throws<ExcFileIO>(() => new Reader().FileOpen(path));
                    // the failed open has let go of the file
                    new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
                    // Keeping only the first half of a valid file cuts off its content, which must
                    // also be reported as ExcFileIO.
                    byte[] bytes = File.ReadAllBytes(file.Path);
                    File.WriteAllBytes(path, bytes.Take(bytes.Length / 2).ToArray());
                    Assert.Throws<ExcFileIO>(() => new Reader().FileOpen(path));
                }
                finally
                {
                    // Removes the scratch file whether or not an assertion failed; Dispose removes
                    // the TestFile's own file.
                    File.Delete(path);
                }
            }
        }

        [Fact]
        public void ChunkClaimingMoreBytesThanTheFileHoldsThrows()
        {
            using (TestFile file = new TestFile())
            {
                // Closed so the file's bytes can be rewritten, then reopened on the patched bytes
                // below.
                file.Reader.FileClose();
                byte[] bytes = File.ReadAllBytes(file.Path);
                byte[] size = Encoding.ASCII.GetBytes("Size=8 ");
                // Finds the first byte offset where the ASCII text "Size=8 " starts. First throws
                // if the file holds no such text, which would fail the test.
                int at = Enumerable.Range(0, bytes.Length).First(i => bytes.Skip(i).Take(size.Length).SequenceEqual(size));
                // Writes the 12-byte text over the 7-byte text in place, so the five bytes after
                // it are overwritten too and the file length is unchanged.
                Encoding.ASCII.GetBytes("Size=9999999").CopyTo(bytes, at);
                File.WriteAllBytes(file.Path, bytes);

                file.Reader.FileOpen(file.Path);
                // Opening the patched file succeeds. The bad size only surfaces as ExcFileIO when
                // channel 1 of recording 1 is read.
                Assert.Throws<ExcFileIO>(() => file.Reader.GetChannelData<int>(1, TestFile.Analog, 1));
            }
        }

        [Fact]
        public void UnknownFileOrDataGivesAnEmptyResult()
        {
            // A missing file gives an empty Magic and version -1 rather than throwing, while a
            // foreign file makes GetFileInfo throw ExcFileIO.
            InfoFile info = new Reader().GetFileInfo(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            Assert.Equal("", info.Magic);
            Assert.Equal(-1, info.FileVersion);
            using (TestFile file = new TestFile())
            {
                // Recording 9, a fresh stream id, channel 9, and a window whose start 5000 is
                // after its end 1000 each give an empty result.
                Assert.Empty(file.Reader.GetChannelData<int>(9, TestFile.Analog, 1));
                Assert.Empty(file.Reader.GetChannelData<int>(2, Guid.NewGuid(), 1));
                Assert.Empty(file.Reader.GetChannelData<int>(2, TestFile.Analog, 9));
                Assert.Empty(file.Reader.GetChannelData<int>(2, TestFile.Analog, 1, 5000, 1000));
                Assert.Empty(file.Reader.GetEvents<int>(9, TestFile.Events, 1));
                // The windowed calls that build data objects return null for an unknown recording
                // rather than an empty object.
                Assert.Null(file.Reader.GetDataEvents(9, TestFile.Events, 1, 0, 8000, 8000, false));
                Assert.Null(file.Reader.GetDataTimeStamp(9, TestFile.Stamps, 1, 0, 8000, 8000, false));
                Assert.Null(file.Reader.GetDataSegment(9, TestFile.Segments, 1, 0, 8000, 8000, false, out _).dataSegments);
                Assert.Null(file.Reader.GetDataAverage(9, TestFile.Averages, 1, 0, 8000, 8000, false, out _).dataAverage);
                // Each SetReaderPosition overload reports failure for an unknown recording.
                Assert.False(file.Reader.SetReaderPosition(9, TestFile.Segments, 1, 0, true));
                Assert.False(file.Reader.SetReaderPosition(9, TestFile.Analog, 0L));
                Assert.False(file.Reader.SetReaderPosition(9, TestFile.Analog, new List<int> { 1 }, 0L));
            }
        }
    }
}
