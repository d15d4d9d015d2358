/*
 * One encoder output: a file path, plus From and Length, which FfMpegHelper leaves at zero.
 */
namespace Brarovo.beldaVia.VideoStorage {
    class EncodedFile
    {
        public string FilePath { get; set; }
        public int From { get; set; }
        public double Length { get; set; }
    }
}
