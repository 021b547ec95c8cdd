using System;


namespace PageLiftLib7
{
    /// <summary>
    /// A corner in the photo's pixels: x the column, y the row.
    /// </summary>
    public struct QuadPoint
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// The page's four corners in the photo.
    /// </summary>
    public sealed class Quadrilateral
    {
        public QuadPoint UpperLeftCorner;
        public QuadPoint UpperRightCorner;
        public QuadPoint LowerLeftCorner;
        public QuadPoint LowerRightCorner;

        public Quadrilateral()
        {
        }
    }
}
