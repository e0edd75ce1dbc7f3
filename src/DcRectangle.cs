using System;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    /// <summary>
    /// Integer rectangle value type: the pixel area that WritePixels, CopyPixels and Render work on.
    /// </summary>
    public struct DcRectangle
    {
        public DcRectangle(int x, int y, int width, int height) : this()
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }
    }
}
