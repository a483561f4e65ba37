using System;
using System.Drawing;
using Xunit;

/// <summary>Reads the modules that a control drew from its saved image.</summary>
static class DrawnModules
{
    /// <summary>Samples the dark modules of a columns-by-rows grid laid over the bounds of the dark pixels.</summary>
    internal static bool[,] Modules(Bitmap image, int columns, int rows)
    {
        int left = image.Width, top = image.Height, right = -1, bottom = -1;
        for (int y = 0; y < image.Height; y++)
            for (int x = 0; x < image.Width; x++)
                if (image.GetPixel(x, y).GetBrightness() < 0.5f)
                {
                    left = Math.Min(left, x); right = Math.Max(right, x);
                    top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                }
        var modules = new bool[rows, columns];
        for (int r = 0; r < rows && right >= 0; r++)
            for (int c = 0; c < columns; c++)
                modules[r, c] = image.GetPixel(left + (int)((c + 0.5) * (right - left + 1) / columns), top + (int)((r + 0.5) * (bottom - top + 1) / rows)).GetBrightness() < 0.5f;
        return modules;
    }

    /// <summary>Asserts that the drawn modules are zint's --dump rows, each row's hex without its spaces.</summary>
    internal static void AssertModules(Bitmap image, int columns, params string[] zint)
    {
        var modules = Modules(image, columns, zint.Length);
        for (int r = 0; r < zint.Length; r++)
            for (int c = 0; c < columns; c++)
                Assert.Equal((Convert.ToInt32(zint[r].Substring(c / 4, 1), 16) >> 3 - c % 4 & 1) == 1, modules[r, c]);
    }
}
