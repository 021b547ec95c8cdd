using System;

namespace DsCamera
{
    /// <summary>
    /// An entry of the resolution list: the resolution, shown as its width and height.
    /// </summary>
    public class ResolutionStrings
    {
        public ResolutionStrings(Resolutions.Resolution resolution)
        {
            this.Resolution = resolution;
        }

        public Resolutions.Resolution Resolution { get; private set; }

        /// <summary>
        /// The text the list shows, e.g. "1280 x 720".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} x {1}", this.Resolution.Width, this.Resolution.Height);
        }
    }
}
