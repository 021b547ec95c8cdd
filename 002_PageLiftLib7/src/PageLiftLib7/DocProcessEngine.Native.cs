using System;


namespace PageLiftLib7
{
    public sealed partial class DocProcessEngine
    {
        /// <summary>
        /// Frees m_in and its pixel data, and leaves m_in null.
        /// </summary>
        private unsafe void tr()
        {
            Module1.FreeImage((Image*) this.m_in);
            this.m_in = null;
        }
    }
}
