using System.IO;

namespace TaldaRio
{
    /// <summary>
    /// One file of a multipart upload: the form field name, the file name, its content type and
    /// the stream its bytes are read from.
    /// </summary>
    public class UploadFileDef
    {
        public string Name;
        public string Filename;
        public string ContentType;
        public Stream Stream;
    }
}
