using System.Drawing;
using System.IO;

namespace ObraRo
{
    /// <summary>Methods to help with icons and transfering them between client and server</summary>
    public class GraphicsServices
    {
        public static Bitmap ConvertToBitmap(Icon icon)
        {
            // The stream is disposed on return but never read or written; the bitmap does not
            // depend on it.
            using (MemoryStream ms = new MemoryStream())
            {
                Bitmap tempBmp = icon.ToBitmap();
                // Each pixel is copied into a fresh bitmap of the same size. Alpha is kept, so
                // transparent icon areas stay transparent.
                Bitmap bmp = new Bitmap(tempBmp.Width, tempBmp.Height);
                for (int i = 0; i < tempBmp.Width; i++)
                {
                    for (int j = 0; j < tempBmp.Height; j++)
                    {
                        int a = System.Convert.ToInt32(tempBmp.GetPixel(i, j).A);
                        int r = System.Convert.ToInt32(tempBmp.GetPixel(i, j).R);
                        int g = System.Convert.ToInt32(tempBmp.GetPixel(i, j).G);
                        int b = System.Convert.ToInt32(tempBmp.GetPixel(i, j).B);

                        bmp.SetPixel(i, j, Color.FromArgb(a, r, g, b));
                    }
                }
                tempBmp.Dispose();
                return bmp;
            }
        }
    }
}
