/*
 * Builds WPF bitmaps and wraps them behind IBitmapImage, from a stream, a file path (optionally
 * decoded to a smaller size), blank dimensions and format, an existing WriteableBitmap, or another
 * image. Each factory method tries once and, on OutOfMemoryException, forces a full garbage
 * collection and tries again, letting a second failure propagate; any other exception from the
 * first attempt yields null. The nested BitmapImage keeps its pixels either in a frozen decoded
 * source or in a WriteableBitmap. It maps DcPixelFormats to WPF formats and back, and it converts,
 * crops, scales and composites through WPF bitmap classes. A multi-frame file keeps its path so
 * that SelectActiveFrame can decode another page later.
 */
using Mivolix.DocumentCaptureCore.ImagingCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public class DcBitmapFactory
    {
        /// <summary>
        /// Decodes the first frame of the stream. Any failure other than running out of memory
        /// returns null. Running out of memory rewinds the stream and triggers a full collection and
        /// one more attempt, and exceptions from that attempt propagate.
        /// </summary>
        public static IBitmapImage CreateBitmap(Stream stream)
        {
            try
            {
                return new BitmapImage(stream);
            }
            catch (OutOfMemoryException)
            {
                stream.Position = 0;
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception)
            {
                return null;
            }
            return new BitmapImage(stream);
        }
        /// <summary>
        /// Uses the same single-retry scheme as the stream overload, but nothing is rewound because
        /// each attempt reopens the file by path.
        /// </summary>
        public static IBitmapImage CreateBitmap(string file)
        {
            try
            {
                return new BitmapImage(file);
            }
            catch (OutOfMemoryException)
            {
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception)
            {
                return null;
            }
            return new BitmapImage(file);
        }
        /// <summary>
        /// The result holds only a frozen decoded source and no WriteableBitmap, so WritePixels
        /// does nothing and BackBuffer reports IntPtr.Zero on it.
        /// </summary>
        public static IBitmapImage CreateBitmap(string file, int decodePixelWidth, int decodePixelHeight)
        {
            try
            {
                return new BitmapImage(file, decodePixelWidth, decodePixelHeight);
            }
            catch (OutOfMemoryException)
            {
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception)
            {
                return null;
            }
            return new BitmapImage(file, decodePixelWidth, decodePixelHeight);
        }
        /// <summary>
        /// A DcPixelFormats value that GetPixelFormat has no case for throws
        /// NotImplementedException, which the general catch turns into null. The blank bitmap is
        /// left unfrozen so it can be written.
        /// </summary>
        public static IBitmapImage CreateBitmap(int pixelWidth, int pixelHeight, double dpiX, double dpiY, DcPixelFormats pixelFormat)
        {
            try
            {
                return BitmapImage.Create(
                     pixelWidth,
                     pixelHeight,
                     dpiX,
                     dpiY,
                     pixelFormat);
            }
            catch (OutOfMemoryException)
            {
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception)
            {
                return null;
            }
            return BitmapImage.Create(
                     pixelWidth,
                     pixelHeight,
                     dpiX,
                     dpiY,
                     pixelFormat);
        }

        /// <summary>
        /// The argument must be a WriteableBitmap; any other type fails the cast, and the general
        /// catch then returns null. The wrapper keeps that same instance unfrozen, so changes made
        /// through either reference are shared.
        /// </summary>
        public static IBitmapImage CreateFromWindowsBitmap(object writableBitmap)
        {
            try
            {
                return new BitmapImage((WriteableBitmap)writableBitmap);
            }
            catch (OutOfMemoryException)
            {
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
            }
            catch (Exception)
            {
                return null;
            }
            return new BitmapImage((WriteableBitmap)writableBitmap);
        }

        /// <summary>
        /// Copies only images made by this factory. Any other IBitmapImage, and null, throws
        /// NotSupportedException, and unlike the other methods nothing here is caught. The copy is
        /// frozen.
        /// </summary>
        public static IBitmapImage CreateBitmap(IBitmapImage bitmap)
        {
            if (bitmap is BitmapImage)
            {
                return new BitmapImage((BitmapImage)bitmap);
            }
            throw new NotSupportedException();
        }
        #region BitmapImage
        /// <summary>
        /// The pixels live in innerBitmap on the decode-size path and in bmp on every other path.
        /// Bitmap prefers innerBitmap; reading members go through Bitmap, writing members use bmp.
        /// </summary>
        class BitmapImage : IBitmapImage
        {
            /// <summary>
            /// Set only by the decode-size constructor; the frozen WPF BitmapImage it holds cannot
            /// be written.
            /// </summary>
            BitmapSource innerBitmap;
            /// <summary>
            /// Holds the pixels for every other path. The decoding and copying paths freeze it,
            /// while Create and the WriteableBitmap wrapper leave it writable. SelectActiveFrame
            /// replaces it.
            /// </summary>
            WriteableBitmap bmp;
            /// <summary>
            /// Set only when a file decoded by path has more than one frame; SelectActiveFrame
            /// reopens this path to reach the other frames.
            /// </summary>
            readonly string originalFileName;

            /// <summary>
            /// Maps exactly four DcPixelFormats values, and every other value, DontCare included,
            /// throws NotImplementedException. That in turn affects Create, Clone(format), both
            /// CopyPixels and ShouldConvert.
            /// </summary>
            static PixelFormat GetPixelFormat(DcPixelFormats pixelFormat)
            {
                switch (pixelFormat)
                {
                    case DcPixelFormats.Format1bppIndexed:
                        return PixelFormats.Indexed1;
                    
                    case DcPixelFormats.Format24bppRgb:
                        return PixelFormats.Bgr24;
                        
                    case DcPixelFormats.Format8bppIndexed:
                        return PixelFormats.Indexed8;

                    case DcPixelFormats.Format32bppArgb:
                        return PixelFormats.Bgra32;

                    default:
                        throw new NotImplementedException();
                }
            }

            /// <summary>
            /// Uses the protected empty constructor and sets only bmp, unfrozen, so that
            /// WritePixels, BackBuffer and Render can modify the new image.
            /// </summary>
            public static IBitmapImage Create(int pixelWidth, int pixelHeight, double dpiX, double dpiY, DcPixelFormats pixelFormat)
            {
                return new BitmapImage()
                {
                    bmp = new WriteableBitmap(pixelWidth, pixelHeight, dpiX, dpiY, GetPixelFormat(pixelFormat), GetPalette(pixelFormat))
                };
            }

            /// <summary>
            /// Only the two indexed formats get a fixed palette (black and white for 1bpp, 256
            /// grays for 8bpp); every other format passes null.
            /// </summary>
            static BitmapPalette GetPalette(DcPixelFormats pixelFormat)
            {
                switch(pixelFormat)
                {
                    case DcPixelFormats.Format1bppIndexed:
                        return BitmapPalettes.BlackAndWhite;

                    case DcPixelFormats.Format8bppIndexed:
                        return BitmapPalettes.Gray256;

                    default:
                        return null;
                }
            }
            /// <summary>
            /// Defaults to 1, and only the path constructor overwrites it, so an image decoded from
            /// a stream reports one frame even when the stream holds more.
            /// </summary>
            readonly int frameCount = 1;
            public BitmapImage(Stream stream)
            {
                // OnLoad decodes the whole stream during this call, so the caller may close the
                // stream afterwards. The position the stream is left at is why the factory rewinds
                // before retrying. PreservePixelFormat keeps the file's own format.
                var decoder = BitmapDecoder.Create(stream, 
                    BitmapCreateOptions.PreservePixelFormat, 
                    BitmapCacheOption.OnLoad);
                this.bmp = new WriteableBitmap(decoder.Frames[0]);
                // Once frozen, the bitmap is read-only, so WritePixels and Render on this image
                // throw.
                this.bmp.Freeze();
            }
            public BitmapImage(string fileName)
            {
                BitmapDecoder decoder = null; 
                // A TIFF, which may hold several pages, is decoded with BitmapCacheOption.Default,
                // while every other type uses OnLoad.
                if(IsTiffFile(fileName))
                {
                    decoder = BitmapDecoder.Create(new Uri(fileName),
                        BitmapCreateOptions.PreservePixelFormat,
                        BitmapCacheOption.Default);
                }
                else
                {
                    decoder = BitmapDecoder.Create(new Uri(fileName),
                        BitmapCreateOptions.PreservePixelFormat,
                        BitmapCacheOption.OnLoad);
                }
                // Only frame 0 is copied into bmp; the total frame count is read from the same
                // decoder afterwards.
                this.bmp = new WriteableBitmap(decoder.Frames[0]);
                this.frameCount = decoder.Frames.Count;
                // FrameCount reads the value set just above. The path is therefore stored only for
                // multi-frame files, and a single-frame image accepts only index 0 in
                // SelectActiveFrame.
                if(this.FrameCount != 1)
                {
                    this.originalFileName = fileName;
                }
                this.bmp.Freeze();
            }

            /// <summary>
            /// The extension is compared ignoring case, so Path.GetExtension("a.TIF") gives ".TIF",
            /// which matches ".tif", while "a.tif.bak" gives ".bak" and does not match.
            /// </summary>
            private static bool IsTiffFile(string fileName)
            {
                return string.Compare(".tiff", Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase) == 0 ||
                    string.Compare(".tif", Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase) == 0;
            }

            /// <summary>
            /// A decode dimension left at 0 lets WPF scale that side to keep the aspect ratio;
            /// giving both as nonzero produces exactly that size.
            /// </summary>
            public BitmapImage(string fileName, int decodePixelWidth, int decodePixelHeight)
            {
                global::System.Windows.Media.Imaging.BitmapImage bmpImage = new global::System.Windows.Media.Imaging.BitmapImage();
                bmpImage.BeginInit();
                bmpImage.UriSource = new Uri(fileName);
                bmpImage.CacheOption = BitmapCacheOption.OnLoad;
                bmpImage.DecodePixelHeight = decodePixelHeight;
                bmpImage.DecodePixelWidth = decodePixelWidth;
                bmpImage.EndInit();
                bmpImage.Freeze();
                // bmp stays null here, so BackBuffer, BackBufferStride, WritePixels, Freeze and
                // CreateBitmapLock act on nothing, while reading members go through Bitmap.
                this.innerBitmap = bmpImage;
            }

            /// <summary>
            /// Copies whichever store the source's Bitmap returns into a new frozen
            /// WriteableBitmap. The frame count and file path are not carried over, so the copy
            /// reports one frame.
            /// </summary>
            public BitmapImage(BitmapImage bmpImage)
            {
                this.bmp = new WriteableBitmap(bmpImage.Bitmap);
                this.bmp.Freeze();
            }

            public BitmapImage(WriteableBitmap bmpImage)
            {
                this.bmp = bmpImage;
            }

            /// <summary>
            /// Translates a WPF format back for the PixelFormat property. Several WPF formats
            /// collapse into one value: both BlackWhite and Indexed1 become Format1bppIndexed, and
            /// both Gray8 and Indexed8 become Format8bppIndexed. Formats absent from the table
            /// report DontCare.
            /// </summary>
            static Dictionary<PixelFormat, DcPixelFormats> formats;

            static BitmapImage()
            {
                formats = new Dictionary<PixelFormat, DcPixelFormats>();
                formats[PixelFormats.Bgr24] = DcPixelFormats.Format24bppRgb;
                
                formats[PixelFormats.Bgr32] = DcPixelFormats.Format32bppRgb;
                formats[PixelFormats.Bgra32] = DcPixelFormats.Format32bppArgb;
               
                formats[PixelFormats.Indexed1] = DcPixelFormats.Format1bppIndexed;
                formats[PixelFormats.BlackWhite] = DcPixelFormats.Format1bppIndexed;
                
                formats[PixelFormats.Gray8] = DcPixelFormats.Format8bppIndexed;
                formats[PixelFormats.Indexed8] = DcPixelFormats.Format8bppIndexed;
                
                formats[PixelFormats.Indexed4] = DcPixelFormats.Format4bppIndexed;

                formats[PixelFormats.Rgb48] = DcPixelFormats.Format48bppRgb;
                formats[PixelFormats.Gray16] = DcPixelFormats.Format16bppGrayScale;
            }

            public int FrameCount
            {
                get { return this.frameCount; }
            }

            public float HorizontalResolution
            {
                // Unlike PixelWidth, this property has no fallback: when Bitmap is null, the
                // null-conditional yields null and .Value throws InvalidOperationException.
                get { return (float)(this.Bitmap?.DpiX).Value; }
            }

            public BitmapSource Bitmap
            {
                // The decode-size store takes precedence when it is set; otherwise bmp is
                // returned, which may be frozen or not.
                get { return this.innerBitmap != null ? this.innerBitmap : this.bmp; }
            }

            public DcPixelFormats PixelFormat
            {
                get
                {
                    // Reads the actual format of whichever store Bitmap returns; for example, a
                    // Gray8 source reports Format8bppIndexed even though it has no palette.
                    if (formats.ContainsKey(this.Bitmap.Format))
                        return formats[this.Bitmap.Format];
                    else
                        return DcPixelFormats.DontCare;
                }
            }

            /// <summary>
            /// Used by Create, Clone and ResizeImage, each of which fills bmp immediately after.
            /// </summary>
            protected BitmapImage()
            {
            }

            public int PixelHeight
            {
                // Reports 0 when neither store is set, as happens after a failed
                // SelectActiveFrame.
                get { return this.Bitmap != null ? this.Bitmap.PixelHeight : 0; }
            }

            public int PixelWidth
            {
                get { return this.Bitmap != null ? this.Bitmap.PixelWidth : 0; }
            }

            public DcSize Size
            {
                get { return new DcSize(this.PixelWidth, this.PixelHeight); }
            }

            public float VerticalResolution
            {
                get { return (float)(this.Bitmap?.DpiY).Value; }
            }

            /// <summary>
            /// The stride and the back buffer come only from bmp, so a decode-size image returns 0
            /// and IntPtr.Zero. Writes through BackBuffer belong between Lock and Unlock, which
            /// CreateBitmapLock provides.
            /// </summary>
            public int BackBufferStride
            {
                get
                {
                    if (this.bmp != null) return this.bmp.BackBufferStride;
                    return 0;
                }
            }

            public IntPtr BackBuffer
            {
                get
                {
                    if (this.bmp != null) return this.bmp.BackBuffer;
                    return IntPtr.Zero;
                }
            }


            public void Dispose()
            {
            }

            /// <summary>
            /// Returns 0 on success and -1 on failure. For a multi-frame file, it reopens the
            /// stored path and decodes frameIndex into a new frozen bmp. A single-frame image
            /// succeeds only for index 0 and keeps its pixels. Any other exception, such as an
            /// index out of range, lands in the outer catch and yields -1.
            /// </summary>
            public int SelectActiveFrame(int frameIndex)
            {
                try
                {
                    if (!string.IsNullOrEmpty(this.originalFileName))
                    {
                        // Dropping the previous page first lets its pixels be collected before the
                        // next decode. After a failed call, bmp stays null, Bitmap returns null
                        // and the size properties report 0.
                        this.bmp = null;
                        // Up to five attempts are made; only OutOfMemoryException leads to another
                        // attempt, and any other exception leaves the loop through the outer
                        // catch.
                        for (int i = 0; i < 5; ++i)
                        {
                            try
                            {
                                var decoder = BitmapDecoder.Create(new Uri(this.originalFileName),
                                         BitmapCreateOptions.PreservePixelFormat,
                                         BitmapCacheOption.Default);
                                this.bmp = new WriteableBitmap(decoder.Frames[frameIndex]);
                                this.bmp.Freeze();
                                return 0;
                            }
                            catch (OutOfMemoryException)
                            {
                                System.GC.Collect();
                                System.GC.WaitForPendingFinalizers();
                                System.GC.Collect();
                            }
                        }
                    }
                    // Reached when no path is stored, or when all five attempts ran out of memory.
                    // In the second case -1 results, because a stored path implies FrameCount is
                    // not 1.
                    if(this.FrameCount == 1 && frameIndex == 0) return 0;
                }
                catch { }
                return -1;
            }

            public void WritePixels(DcRectangle targetRect, byte[] buffer, int bufferStride)
            {
                // Buffer rows are bufferStride bytes apart, and the input offset is 0. A
                // decode-size image ignores the call, and a frozen bmp throws.
                if (this.bmp != null) this.bmp.WritePixels(new System.Windows.Int32Rect(targetRect.X, targetRect.Y, targetRect.Width, targetRect.Height), buffer, bufferStride, 0);
            }
            public void WritePixels(DcRectangle targetRect, IntPtr buffer, int bufferSize, int bufferStride)
            {
                // Works like the array overload, but reads bufferSize bytes from unmanaged memory.
                if (this.bmp != null) this.bmp.WritePixels(new System.Windows.Int32Rect(targetRect.X, targetRect.Y, targetRect.Width, targetRect.Height), buffer, bufferSize, bufferStride);
            }

            public object Clone()
            {
                // Produces a deep copy through the copy constructor; the clone is frozen and
                // reports one frame.
                return new BitmapImage(this);
            }

            public IBitmapImage Clone(DcPixelFormats pixelFormat)
            {
                // Only 1bpp indexed and 24bpp RGB targets are handled; any other value throws
                // NotImplementedException. The converted result is frozen and reports one frame.
                if (pixelFormat == DcPixelFormats.Format1bppIndexed || pixelFormat == DcPixelFormats.Format24bppRgb)
                {
                    BitmapImage bmpImage = new BitmapImage();
                    FormatConvertedBitmap formatImage = new FormatConvertedBitmap();
                    formatImage.BeginInit();
                    formatImage.Source = this.Bitmap;
                    formatImage.DestinationFormat = GetPixelFormat(pixelFormat);
                    formatImage.EndInit();
                    formatImage.Freeze();
                    bmpImage.bmp = new WriteableBitmap(formatImage);
                    bmpImage.bmp.Freeze();
                    return bmpImage;
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            void CopyPixels(BitmapSource inBmp, DcRectangle sourceRect, byte[] pixels, int stride, int offset)
            {
                inBmp.CopyPixels(new System.Windows.Int32Rect(sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height),
                pixels,
                stride,
                offset);
            }
            /// <summary>
            /// Fills pixels from offset onward, with rows stride bytes apart, in the requested
            /// format. The stride must fit that format, not the stored one: a 100-pixel-wide region
            /// requested as Format24bppRgb needs a stride of at least 300.
            /// </summary>
            public void CopyPixels(DcRectangle sourceRect, byte[] pixels, int stride, int offset, DcPixelFormats pixelFormat)
            {
                if(this.ShouldConvert(pixelFormat))
                {
                    FormatConvertedBitmap formatBmp = new FormatConvertedBitmap();
                    formatBmp.BeginInit();
                    formatBmp.Source = this.Bitmap;
                    formatBmp.DestinationFormat = GetPixelFormat(pixelFormat);
                    formatBmp.EndInit();

                    this.CopyPixels(formatBmp, sourceRect, pixels, stride, offset);
                }
                else
                {
                    this.CopyPixels(this.Bitmap, sourceRect, pixels, stride, offset);
                }
            }

            /// <summary>
            /// No conversion is needed when the formats already match, or for BlackWhite requested
            /// as 1bpp and Gray8 requested as 8bpp, which share a bit depth. GetPixelFormat runs
            /// first, so an unmapped request such as DontCare throws NotImplementedException.
            /// </summary>
            private bool ShouldConvert(DcPixelFormats pixelFormat)
            {
                PixelFormat format = GetPixelFormat(pixelFormat);
                if (format == this.Bitmap.Format) return false;

                if (this.Bitmap.Format == PixelFormats.BlackWhite && pixelFormat == DcPixelFormats.Format1bppIndexed) return false;

                if (this.Bitmap.Format == PixelFormats.Gray8 && pixelFormat == DcPixelFormats.Format8bppIndexed) return false;
                return true;
            }

            /// <summary>
            /// This helper takes bufferSize before stride, while the public overload takes stride
            /// first, so the call sites pass them swapped.
            /// </summary>
            void CopyPixels(BitmapSource inBmp, DcRectangle sourceRect,  IntPtr pixels, int bufferSize, int stride)
            {
                inBmp.CopyPixels(
                new System.Windows.Int32Rect(sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height),
                pixels,
                bufferSize,
                stride
                );
            }

            public void CopyPixels(DcRectangle sourceRect, IntPtr pixels, int stride, int bufferSize, DcPixelFormats pixelFormat)
            {
                if(this.ShouldConvert(pixelFormat))
                {
                    FormatConvertedBitmap formatBmp = new FormatConvertedBitmap();
                    formatBmp.BeginInit();
                    formatBmp.Source = this.Bitmap;
                    formatBmp.DestinationFormat = GetPixelFormat(pixelFormat);
                    formatBmp.EndInit();
                    this.CopyPixels(formatBmp, sourceRect, pixels, bufferSize, stride);
                }
                else
                    this.CopyPixels(this.Bitmap, sourceRect, pixels, bufferSize, stride);
            }

            public IBitmapImage ResizeImage(int width, int height, DcBitmapScalingMode scalingMode)
            {
                BitmapImage image = new BitmapImage();
                // The scale factors are target over current for each axis, so 1000x500 resized to
                // 250x250 gives 0.25 and 0.5, and the aspect ratio is not kept.
                var frame =
                    BitmapFrame.Create(new TransformedBitmap(this.Bitmap, new ScaleTransform((float)width / this.Bitmap.PixelWidth, (float)height / this.Bitmap.PixelHeight)));
                frame.Freeze();

                image.bmp = new WriteableBitmap(frame);
                image.bmp.Freeze();
                return image;
            }

            /// <summary>
            /// Draws the drawings in array order, later ones on top, with scalingMode applied to
            /// the whole group. At 96 DPI one drawing unit is one pixel, so pixel rectangles map
            /// directly. The context must be closed before Render for the visual's content to be
            /// complete.
            /// </summary>
            public static BitmapFrame Draw(int width, int height, BitmapScalingMode scalingMode, params Drawing[] drawings)
            {
                DrawingVisual drawingVisual = new DrawingVisual();
                DrawingContext drawingContext = drawingVisual.RenderOpen();
                DrawingGroup group = new DrawingGroup();
                RenderOptions.SetBitmapScalingMode(group, scalingMode);

                foreach (Drawing dr in drawings)
                {
                    group.Children.Add(dr);
                }

                drawingContext.DrawDrawing(group);
                RenderTargetBitmap b = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
                drawingContext.Close();
                b.Render(drawingVisual);
                return BitmapFrame.Create(b);
            }

            /// <summary>
            /// Draws the src area of image into the target area of this image, over what was there.
            /// Like WritePixels it needs an unfrozen image; pixels outside target keep their values.
            /// </summary>
            public void Render(IBitmapImage image, DcRectangle target, DcRectangle src)
            {
                // The first layer is this image at full size; the second is the src crop of the
                // other image, stretched to fit target.
                BitmapFrame frame = Draw(this.PixelWidth, this.PixelHeight, BitmapScalingMode.Unspecified,
                    new ImageDrawing(this.bmp, new Rect(0, 0, this.PixelWidth, this.PixelHeight)),
                    new ImageDrawing(
                        new CroppedBitmap(image.Bitmap, new System.Windows.Int32Rect(src.X, src.Y, src.Width, src.Height)),
                        new Rect(target.X, target.Y, target.Width, target.Height)));
                // Converts the composite back to this image's own format and palette, so the bytes
                // copied out match bmp's layout for WritePixels.
                FormatConvertedBitmap converted = new FormatConvertedBitmap(frame, this.bmp.Format, this.bmp.Palette, 0);
                // Rounds the stride up to whole bytes: a 10-pixel width gives (10+7)/8 = 2 bytes
                // at 1 bpp and 30 bytes at 24 bpp.
                int stride = (target.Width * this.bmp.Format.BitsPerPixel + 7) / 8;
                byte[] pixels = new byte[stride * target.Height];
                this.CopyPixels(converted, target, pixels, stride, 0);
                this.WritePixels(target, pixels, stride);
            }

            public void Freeze()
            {
                // Decode-size images have no bmp and are already frozen, so nothing happens for
                // them.
                if (this.bmp != null)
                {
                    this.bmp.Freeze();
                }
            }

            public IDisposable CreateBitmapLock()
            {
                // Locks bmp now and unlocks it on Dispose; wrap back-buffer writes in a using
                // block. With no bmp, nothing is locked.
                return new BitmapLock(this.bmp);
            }

            class BitmapLock : IDisposable
            {
                WriteableBitmap bmp;
                internal BitmapLock(WriteableBitmap bmp)
                {
                    this.bmp = bmp;
                    if (bmp != null) bmp.Lock();
                }

                public void Dispose()
                {
                    // Exceptions from Unlock are swallowed so that disposing the lock does not
                    // throw.
                    try
                    {
                        if (this.bmp != null)
                            this.bmp.Unlock();
                    }
                    catch { }
                }
            }
        }
        #endregion
    }
}
