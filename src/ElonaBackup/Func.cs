using System.Drawing;
using System.Drawing.Imaging;

namespace ElonaBackup
{
    static class Func
    {
        /// <summary>
        /// Copies the window's client area from the screen, so whatever covers the window shows too.
        /// The bitmap is the client size divided by size_divisor; 1 keeps it whole.
        /// </summary>
        public static Bitmap CaptureClient(System.IntPtr hWnd, int size_divisor)
        {
            NativeMethods.RECT rect;
            NativeMethods.POINT origin = new NativeMethods.POINT();
            NativeMethods.GetClientRect(hWnd, out rect);
            NativeMethods.ClientToScreen(hWnd, ref origin);

            using(Bitmap screen = new Bitmap(rect.right - rect.left, rect.bottom - rect.top))
            {
                using(Graphics g = Graphics.FromImage(screen))
                {
                    g.CopyFromScreen(origin.x, origin.y, 0, 0, screen.Size);
                }
                return new Bitmap(screen, screen.Width / size_divisor, screen.Height / size_divisor);
            }
        }

        /// <summary>
        /// Returns null when no installed encoder handles the format.
        /// </summary>
        public static ImageCodecInfo GetEncoder(ImageFormat format)
        {
            foreach(ImageCodecInfo codec in ImageCodecInfo.GetImageEncoders())
            {
                if(codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }
            return null;
        }
    }
}
