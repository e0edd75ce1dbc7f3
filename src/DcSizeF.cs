/*
 * Single-precision size with value equality on Width and Height, where Empty is the default 0x0.
 * The operators go through Equals, and the hash comes from ValueType.
 */
using System;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public struct DcSizeF
    {
        static DcSizeF szEmpty;

        public DcSizeF(float width, float height) : this()
        {
            this.Width = width;
            this.Height = height;
        }

        public float Height { get; set; }

        public float Width { get; set; }

        public static DcSizeF Empty
        {
            get
            {
                return szEmpty;
            }
        }

        public override bool Equals(object obj)
        {
            bool isSameType = obj is DcSizeF;
            DcSizeF other = (isSameType) ? (DcSizeF)obj : new DcSizeF();
            if (isSameType)
            {
                // Uses exact float comparison: 0.5 and 0.5f match exactly, a NaN side never
                // matches, and tiny rounding differences make two sizes unequal.
                return ((other.Width == this.Width) && (other.Height == this.Height));
            }
            // Returns false for null and for any object that is not a DcSizeF.
            return base.Equals(obj);
        }

        public static bool operator ==(DcSizeF sz1, DcSizeF sz2)
        {
            return sz1.Equals(sz2);
        }

        public static bool operator !=(DcSizeF sz1, DcSizeF sz2)
        {
            return !sz1.Equals(sz2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
