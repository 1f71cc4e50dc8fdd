using System.Drawing;
using Xunit;

namespace ObraRo.Tests
{
    public class GraphicsServicesTests
    {
        [Fact]
        public void BitmapHasTheIconsSizeAndPixels()
        {
            Icon icon = SystemIcons.Application;
            // Icon.ToBitmap gives the reference pixels. The converted bitmap must have the icon's
            // size and the same ARGB value, alpha included, at every point.
            Bitmap expected = icon.ToBitmap();
            Bitmap bitmap = GraphicsServices.ConvertToBitmap(icon);

            Assert.Equal(icon.Size, bitmap.Size);
            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Assert.Equal(expected.GetPixel(x, y).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
                }
            }
        }
    }
}
