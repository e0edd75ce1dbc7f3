namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// Explicit values keep the stored numbers stable if members are added later.
    /// </summary>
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
}
