namespace Branelor.RawDataFileIO
{
    // what identifies a file: its file id and format version
    public class InfoFile
    {
        #region constructor
        public InfoFile(string magic, int fileVersion)
        {
            this.Magic = magic;
            this.FileVersion = fileVersion;
        }
        #endregion

        #region public properties
        public string Magic { get; set; }

        public int FileVersion { get; set; }
        #endregion
    }
}
