/*
 * Checks that DcBitmapEncoder.Save writes no bytes when given a file type it does not recognise.
 */
using System.IO;
using Xunit;

namespace Mivolix.DocumentCaptureCore.ImagingCore.Tests
{
    public class DcBitmapEncoderTests
    {
        [Fact]
        public void SaveWithUnknownFileTypeWritesNothing()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The value 99 is cast to an undefined file type, and the other arguments are
                // null.
                DcBitmapEncoder.Save(null, stream, (ImageFileType)99, null);
                Assert.Equal(0, stream.Length);
            }
        }
    }
}
