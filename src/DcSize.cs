/*
 * Integer size with value equality on Width and Height, where Empty is the default 0x0. Both
 * operators compare through object.Equals, which boxes each operand and calls the override below.
 */
using System;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public struct DcSize
    {
        static DcSize szEmpty;

        public override bool Equals(object obj)
        {
            bool isSameType = obj is DcSize;
            DcSize other = (isSameType) ? (DcSize)obj : new DcSize();
            // Returns false for null or any other type without falling back, so a DcSize never
            // equals a DcSizeF.
            return (isSameType && (other.Width == this.Width) && (other.Height == this.Height));
        }

        public override int GetHashCode()
        {
            // Uses the product as the hash, so 2x3 and 3x2 collide (both 6), and an oversized
            // product wraps in unchecked arithmetic.
            return (Width * Height);
        }

        public static bool operator ==(DcSize sz1, DcSize sz2)
        {
            return object.Equals(sz1, sz2);
        }

        public static bool operator !=(DcSize sz1, DcSize sz2)
        {
            return !object.Equals(sz1, sz2);
        }

        public DcSize(int width, int height) : this()
        {
            this.Width = width;
            this.Height = height;
        }

        public int Height { get; set; }

        public int Width { get; set; }

        public static DcSize Empty
        {
            get
            {
                return szEmpty;
            }
        }
    }
}
