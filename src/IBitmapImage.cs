/*
 * Declares the image contract the imaging code passes around, together with the scaling-mode and
 * file-type enums. The file-type enum selects an encoder, and the contract exposes both the WPF
 * BitmapSource and the raw back buffer.
 */
using System;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public enum DcBitmapScalingMode
    {
        None = 0,
        NearestNeighbor = 1,
    }

    public enum ImageFileType
    {
        Jpeg,
        Png,
        Tiff,
    }

    public interface IBitmapImage : IDisposable, ICloneable
    {
        /// <summary>
        /// The returned object holds the bitmap lock until it is disposed, so back-buffer writes
        /// belong inside a using block.
        /// </summary>
        IDisposable CreateBitmapLock();
        int FrameCount { get; }
        DcPixelFormats PixelFormat { get; }
        BitmapSource Bitmap { get; }
        float HorizontalResolution { get; }
        float VerticalResolution { get; }
        int PixelWidth { get; }
        int PixelHeight { get; }

        void WritePixels(DcRectangle targetRect, byte[] buffer, int bufferStride);

        /// <summary>
        /// The stride and offset describe the caller's buffer in the requested pixelFormat, not the
        /// stored format.
        /// </summary>
        void CopyPixels(DcRectangle sourceRect, byte[] pixels, int stride, int offset, DcPixelFormats pixelFormat);

        void WritePixels(DcRectangle targetRect, IntPtr buffer, int bufferSize, int bufferStride);

        void CopyPixels(DcRectangle sourceRect, IntPtr pixels, int stride, int bufferSize, DcPixelFormats pixelFormat);

        /// <summary>
        /// DcBitmapFactory's implementation returns 0 on success and -1 on failure, rather than
        /// throwing.
        /// </summary>
        int SelectActiveFrame(int frameIndex);

        DcSize Size { get; }

        IBitmapImage Clone(DcPixelFormats pixelFormat);

        void Freeze();

        int BackBufferStride { get; }
        IntPtr BackBuffer { get; }

        /// <summary>
        /// DcBitmapFactory's implementation scales each axis separately to exactly pixelWidth by
        /// pixelHeight.
        /// </summary>
        IBitmapImage ResizeImage(int pixelWidth, int pixelHeight, DcBitmapScalingMode scalingMode);
		
		/// <summary>
		/// Copies the src area of image into target on this image; this image must be writable.
		/// </summary>
		void Render(IBitmapImage image, DcRectangle target, DcRectangle src);
    }
}
