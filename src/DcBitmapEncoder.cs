/*
 * Writes an IBitmapImage to a file or a stream as JPEG, PNG or TIFF using the WPF encoders. The
 * file overload opens the file and hands the stream to the stream overload, which dispatches on
 * fileType to a per-format method. Each of those methods wraps the image's current Bitmap in a
 * single frame and encodes it with the encoder's default settings.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public class DcBitmapEncoder
    {
        public static void Save(IBitmapImage image, string fileName, ImageFileType fileType, Dictionary<string, string> encoderOptions)
        {
           // FileMode.Create truncates an existing file, and the using block closes the file even
           // when encoding throws.
           using (FileStream fs = new FileStream(fileName, FileMode.Create))
           {
               DcBitmapEncoder.Save(image, fs, fileType, encoderOptions);
           }
           
        }

        public static void Save(IBitmapImage image, Stream stream, ImageFileType fileType, Dictionary<string, string> encoderOptions)
        {
            // A fileType outside the three listed cases matches nothing, so nothing is written and
            // no exception is raised.
            switch(fileType)
            {
                case ImageFileType.Jpeg:
                    SaveAsJpeg(image, stream, encoderOptions);
                    break;

                case ImageFileType.Png:
                    SaveAsPng(image, stream, encoderOptions);
                    break;

                case ImageFileType.Tiff:
                    SaveAsTiff(image, stream, encoderOptions);
                    break;
            }
        }

        static void SaveAsTiff(IBitmapImage image, Stream stream, Dictionary<string, string> encoderOptions)
        {
            TiffBitmapEncoder encoder = new TiffBitmapEncoder();
            // Only the Bitmap the image currently holds becomes a frame, so a multi-page source is
            // written as the single page it has selected.
            encoder.Frames.Add(BitmapFrame.Create(image.Bitmap));
            encoder.Save(stream);
        }

        static void SaveAsPng(IBitmapImage image, Stream stream, Dictionary<string, string> encoderOptions)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image.Bitmap));
            encoder.Save(stream);
        }

        static void SaveAsJpeg(IBitmapImage image, Stream stream, Dictionary<string, string> encoderOptions)
        {
            JpegBitmapEncoder encoder = new JpegBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image.Bitmap));
            encoder.Save(stream);
        }
    }
}
