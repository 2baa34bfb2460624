/*
 * Holds what a file header contains: file id and version, the array's name, serial number and
 * layout, date ticks, writing program and version, GUID, tick unit, comment and checksum. It also
 * holds the position of the first recording header, which only this assembly can see.
 */
using System;
using Branelor.DataStream;

namespace Branelor.RawDataFileIO
{
    // contents of the header at the start of a file
    public class FileHeader
    {
        #region constructor
        public FileHeader()
        {
            // Every string field starts empty rather than null.
            this.Magic = "";
            // Starts at -1 rather than a valid position.
            this.FPosFirstRecordingHdr = -1;
            this.MeaName = "";
            this.MeaSN = "";
            this.MeaLayout = "";
            this.ProgramName = "";
            this.ProgramVersion = "";
            // The tick unit defaults to microseconds, so a channel's Tick counts microseconds
            // unless this is changed.
            this.TickUnit = new Unit(enUnit.SECOND, -6);
            this.Comment = "";
        }
        #endregion

        #region private properties
        internal Int64 FPosFirstRecordingHdr { get; set; }
        #endregion

        #region public properties
        public string Magic { get; set; }

        public Int32 FileVersion { get; set; }

        public string MeaName { get; set; }

        public string MeaSN { get; set; }

        public string MeaLayout { get; set; }

        public Int64 DateTicks { get; set; }

        public string ProgramName { get; set; }

        public string ProgramVersion { get; set; }

        public Guid Guid { get; set; }

        public Unit TickUnit { get; set; }

        public string Comment { get; set; }

        public Int64 CheckSum { get; set; }
        #endregion
    }
}
