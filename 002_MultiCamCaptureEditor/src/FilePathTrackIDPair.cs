/*
 * Pairs a file path with a ulong track ID, both set through the constructor.
 */
namespace MultiCamCaptureEditor
{
    public class FilePathTrackIDPair
    {

        public string FilePath { get; set; }
        public ulong TrackID { get; set; }

        public FilePathTrackIDPair(string filePath, ulong trackID)
        {
            FilePath = filePath;
            TrackID = trackID;
        }
    }
}
