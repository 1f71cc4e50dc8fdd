using System.Drawing;

namespace ObraRo
{
    /// <summary>Methods to help with icons and transfering them between client and server</summary>
    public class GraphicsServices
    {
        public static Bitmap ConvertToBitmap(Icon icon)
        {
            Bitmap tempBmp = icon.ToBitmap();
            // Each pixel is copied into a fresh bitmap of the same size. Alpha is kept, so
            // transparent icon areas stay transparent.
            Bitmap bmp = new Bitmap(tempBmp.Width, tempBmp.Height);
            for (int i = 0; i < tempBmp.Width; i++)
            {
                for (int j = 0; j < tempBmp.Height; j++)
                {
                    int a = tempBmp.GetPixel(i, j).A;
                    int r = tempBmp.GetPixel(i, j).R;
                    int g = tempBmp.GetPixel(i, j).G;
                    int b = tempBmp.GetPixel(i, j).B;

                    bmp.SetPixel(i, j, Color.FromArgb(a, r, g, b));
                }
            }
            tempBmp.Dispose();
            return bmp;
        }
    }
}
