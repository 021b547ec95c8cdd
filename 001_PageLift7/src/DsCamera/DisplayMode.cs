using System;
using System.Windows.Forms;

namespace DsCamera
{
    /// <summary>
    /// The display's present orientation, as the camera rotation filter's effect number.
    /// </summary>
    public class DisplayMode
    {
        /// <summary>
        /// 1008 plus the display's quarter turns: 1008 and 1010 are the two orientations in which
        /// the camera frame is not turned, 1009 and 1011 the two in which it is.
        /// </summary>
        public int RotationAngle
        {
            get
            {
                return 1008 + (int)SystemInformation.ScreenOrientation;
            }
        }
    }
}
