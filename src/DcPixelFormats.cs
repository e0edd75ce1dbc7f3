/*
 * Lists the pixel formats the imaging code names; DontCare (-1) is what PixelFormat reports for a
 * WPF format it has no mapping for.
 */
namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public enum DcPixelFormats
    {
        Format1bppIndexed,
        Format4bppIndexed,
        Format8bppIndexed,
        Format24bppRgb,
        Format32bppRgb,
        Format32bppArgb,
        Format32bppPArgb,
        Format48bppRgb,
        Format64bppArgb,
        Format64bppPArgb,
        Format16bppGrayScale,
        DontCare = -1,
    }
}
