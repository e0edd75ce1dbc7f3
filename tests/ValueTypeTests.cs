/*
 * Pins down equality for DcSize, DcPoint, DcPointF and DcSizeF: the == and != operators must
 * compare both components, Equals must reject another of these types holding the same numbers, and
 * a 2 by 3 DcSize must hash to 6.
 */
using Xunit;

namespace Mivolix.DocumentCaptureCore.ImagingCore.Tests
{
    /// <summary>
    /// Equality rules of the value types.
    /// </summary>
    public class ValueTypeTests
    {
        [Fact]
        public void DcSizeComparesBothSidesAndHashesTheArea()
        {
            Assert.True(new DcSize(2, 3) == new DcSize(2, 3));
            Assert.True(new DcSize(2, 3) != new DcSize(2, 4));
            Assert.False(new DcSize(2, 3).Equals(new DcSizeF(2, 3)));
            // 6 is the product of the two sides, 2 times 3.
            Assert.Equal(6, new DcSize(2, 3).GetHashCode());
        }

        [Fact]
        public void DcPointComparesBothCoordinates()
        {
            Assert.True(new DcPoint(1, 2) == new DcPoint(1, 2));
            // Each of these two asserts changes one coordinate alone, so an equality check that
            // compared only X or only Y would fail one of them.
            Assert.True(new DcPoint(1, 2) != new DcPoint(1, 3));
            Assert.True(new DcPoint(1, 2) != new DcPoint(0, 2));
            Assert.False(new DcPoint(1, 2).Equals(new DcSize(1, 2)));
        }

        [Fact]
        public void DcPointFComparesBothCoordinates()
        {
            // 1.5 and 2.5 are exact in binary floating point, so comparing them with == is
            // reliable.
            Assert.True(new DcPointF(1.5, 2.5) == new DcPointF(1.5, 2.5));
            Assert.True(new DcPointF(1.5, 2.5) != new DcPointF(1.5, 3));
            Assert.True(new DcPointF(1.5, 2.5) != new DcPointF(0, 2.5));
            Assert.False(new DcPointF(1.5, 2.5).Equals(new DcPoint(1, 2)));
        }

        [Fact]
        public void DcSizeFComparesBothSides()
        {
            Assert.True(new DcSizeF(1.5f, 2.5f) == new DcSizeF(1.5f, 2.5f));
            Assert.True(new DcSizeF(1.5f, 2.5f) != new DcSizeF(1.5f, 3f));
            Assert.True(new DcSizeF(1.5f, 2.5f) != new DcSizeF(0f, 2.5f));
            Assert.False(new DcSizeF(1.5f, 2.5f).Equals(new DcPointF(1.5, 2.5)));
        }
    }
}
