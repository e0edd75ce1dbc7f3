/*
 * Integer point with value equality on X and Y, where Empty is the default (0,0). Both operators
 * go through Equals, and equal points yield equal hashes because the hash comes from the field
 * values.
 */
using System;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public struct DcPoint
    {
        static DcPoint ptEmpty;

        public DcPoint(int x, int y) : this()
        {
            this.X = x;
            this.Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }

        public static DcPoint Empty
        {
            get
            {
                return ptEmpty;
            }
        }

        public override bool Equals(object obj)
        {
            bool isSameType = obj is DcPoint;
            // A non-DcPoint argument gets a throwaway default here and is then handled by the
            // fallback below.
            DcPoint other = (isSameType) ? (DcPoint)obj : new DcPoint();
            if (isSameType)
            {
                return ((other.X == this.X) && (other.Y == this.Y));
            }
            // Falls back to ValueType.Equals, which returns false for null and for any other type.
            return base.Equals(obj);
        }

        public static bool operator ==(DcPoint pt, DcPoint pt2)
        {
            return pt.Equals(pt2);
        }

        public static bool operator !=(DcPoint pt, DcPoint pt2)
        {
            return !pt.Equals(pt2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
