/*
 * Double-precision point with value equality on X and Y, where Empty is the default (0,0). The
 * operators go through Equals, and the hash comes from ValueType.
 */
using System;

namespace Mivolix.DocumentCaptureCore.ImagingCore
{
    public struct DcPointF
    {
        static DcPointF ptEmpty;

        public DcPointF(double x, double y) : this()
        {
            this.X = x;
            this.Y = y;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public static DcPointF Empty
        {
            get
            {
                return ptEmpty;
            }
        }

        public override bool Equals(object obj)
        {
            bool isSameType = obj is DcPointF;
            DcPointF other = (isSameType) ? (DcPointF)obj : new DcPointF();
            if (isSameType)
            {
                // Uses exact double comparison: 0.1+0.2 does not equal 0.3, a NaN coordinate makes
                // a point unequal to itself, and 0.0 equals -0.0.
                return ((other.X == this.X) && (other.Y == this.Y));
            }
            // Returns false for null and for any object that is not a DcPointF.
            return base.Equals(obj);
        }

        public static bool operator ==(DcPointF pt, DcPointF pt2)
        {
            return pt.Equals(pt2);
        }

        public static bool operator !=(DcPointF pt, DcPointF pt2)
        {
            return !pt.Equals(pt2);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
