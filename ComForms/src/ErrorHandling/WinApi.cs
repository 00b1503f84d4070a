using System.Drawing;
using System.Windows.Forms;

namespace ComForms.ErrorHandling
{
    /// <summary>
    /// Screen access for the error report.
    /// </summary>
    public static class WinApi
    {
        /// <summary>
        /// Returns a picture of the whole virtual screen (all monitors).
        /// </summary>
        public static Image CaptureScreenShot()
        {
            var bounds = SystemInformation.VirtualScreen;
            var shot = new Bitmap(bounds.Width, bounds.Height);
            using (var g = Graphics.FromImage(shot))
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            return shot;
        }
    }
}
