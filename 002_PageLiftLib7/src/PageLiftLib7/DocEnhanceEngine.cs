/*
 * A disposable engine whose constructor, Release and Dispose(bool) bodies are all empty; the
 * public Dispose calls Dispose(true) and then suppresses finalization.
 */
using System;
using System.Runtime.InteropServices;


namespace PageLiftLib7
{
    public sealed class DocEnhanceEngine : IDisposable
    {
        private void Release() {}
        public DocEnhanceEngine()
        {
        }

        protected void Dispose ([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
