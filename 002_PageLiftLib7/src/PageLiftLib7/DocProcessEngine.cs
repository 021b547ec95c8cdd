/*
 * Wraps an unmanaged RGB image pointer, converted from the input DocEnhanceImage at construction,
 * together with a state value that starts at zero; calling the public Dispose passes true and so
 * calls tr.
 */
using System;
using System.Runtime.InteropServices;


namespace PageLiftLib7
{
    public sealed partial class DocProcessEngine : IDisposable
    {
        private unsafe RGBImage* m_in;

        private int m_state;

        public unsafe DocProcessEngine(DocEnhanceImage inputImage)
        
        {
            this.m_in = null;
            this.m_state = 0;
            this.m_in = Module1.ConvertDocEnhanceImageToRGBImage(inputImage);
        }

        protected void Dispose ([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only a true argument reaches tr; a false argument does nothing.
            if (disposing)
            {
                this.tr();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
