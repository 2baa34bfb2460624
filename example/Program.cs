/*
 * Round-trips one recording through a raw data file. It builds a recording header with one analog
 * stream holding a single channel, then writes the file header, that recording header, two runs of
 * samples and the recording's end. It then opens the file again, prints the headers and each run
 * of the channel, and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Branelor.DataStream;
using Branelor.RawDataFileIO;

namespace Branelor.RawDataFileIO.Example
{
    // writes a recording of one analog channel, reads it back and prints it
    public static class Program
    {
        public static void Main()
        {
            string fileName = Path.Combine(Path.GetTempPath(), "example.raw");
            Guid stream = Guid.NewGuid();

            RecordingHeader recording = new RecordingHeader();
            recording.RecordingID = 1;
            recording.Label = "Example";
            recording.AddAnalogStream(stream, Guid.Empty, enAnalogSubType.INTEGER, "Electrodes");
            // Tick 100 is the sampling interval in ticks. The file header below keeps its default
            // tick unit of SECOND with exponent -6, so this channel samples every 100 us.
            recording.AddAnalogStreamChannel(stream, new InfoChannel { ID = 1, Label = "El 1", Tick = 100 });

            Writer writer = new Writer();
            writer.Open(fileName);
            writer.WriteFileHdr(new FileHeader { MeaName = "Example MEA", ProgramName = "Example" });
            writer.WriteRecordingHdr(recording);
            // Five samples 100 ticks apart span 0 to 500, so the second run at 500 starts where
            // this one ends. The last argument is the 4-byte size of an int sample, which matches
            // the channel's default INTEGER raw data type.
            writer.WriteAnalog(stream, 1, 0, new[] { 1, 2, 3, 4, 5 }, sizeof(int));
            writer.WriteAnalog(stream, 1, 500, new[] { 6, 7, 8, 9, 10 }, sizeof(int));
            writer.FinishRecording(1000);
            writer.Close();

            Reader reader = new Reader();
            reader.FileOpen(fileName);
            Console.WriteLine("File: {0}, version {1}, MEA {2}", reader.FileHdr.Magic, reader.FileHdr.FileVersion, reader.FileHdr.MeaName);
            RecordingHeader hdr = reader.RecordingHdr[1];
            Console.WriteLine("Recording {0}: {1}, {2} us", hdr.RecordingID, hdr.Label, hdr.Duration);
            foreach (KeyValuePair<long, int[]> run in reader.GetChannelData<int>(1, stream, 1))
            {
                // Each pair is printed as the run's start time followed by its samples.
                Console.WriteLine("El 1 from {0} us: {1}", run.Key, string.Join(" ", run.Value));
            }
            reader.FileClose();
            // The file is deleted only after the reader has closed it.
            File.Delete(fileName);
        }
    }
}
