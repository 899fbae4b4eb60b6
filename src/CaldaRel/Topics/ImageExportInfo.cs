/*
 * Holds the size, file name, format and output stream for exporting an image.
 */
namespace CaldaRel.Topics
{
    using System.IO;

    public class ImageExportInfo
    {
        public int width;

        public int height;

        public string fileName;

        public string fileFormat;

        public Stream outStream;
    }

}
