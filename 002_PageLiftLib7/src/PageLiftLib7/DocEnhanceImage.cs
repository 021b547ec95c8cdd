using System;


namespace PageLiftLib7
{
    /// <summary>
    /// A picture passed to and from the engine: Width x Height pixels of 4 bytes each (R, G, B and
    /// one unused byte), rows top down with no padding.
    /// </summary>
    public sealed class DocEnhanceImage
    {
        private byte[] m_pixels;

        public DocEnhanceImage()
        {
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public void SetPixelArray(byte[] pixels)
        {
            this.m_pixels = pixels;
        }

        public byte[] GetPixelArray()
        {
            return this.m_pixels;
        }
    }
}
