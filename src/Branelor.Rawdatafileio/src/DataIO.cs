namespace Branelor.RawDataFileIO
{
    // base of Reader and Writer: the constants of the file format
    public abstract class DataIO
    {
        // file id that every file starts with
        public const string Magic = "Branelor Raw Data File";

        // end of every field, the same on every system
        protected const string eol = "\r\n";

        // width of the Comment fields
        protected const int fieldCommentSize = 1000;
    }
}
