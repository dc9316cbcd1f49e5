// Stand-in for the ZXing.Net SkiaSharp binding (ZXing.Net.Bindings.SkiaSharp, not served): the renderer
// that draws ZXing.Net's BitMatrix into an SKBitmap. Written from the program's callers only.
using SkiaSharp;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing.SkiaSharp.Rendering;

public class SKBitmapRenderer : IBarcodeRenderer<SKBitmap>
{
    public SKColor Foreground { get; set; } = SKColors.Black;

    public SKColor Background { get; set; } = SKColors.White;

    public SKBitmap Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, new EncodingOptions());

    // The writer has already scaled the matrix to the requested size, so one set bit is one pixel.
    public SKBitmap Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
    {
        var pixels = new SKColor[matrix.Width * matrix.Height];
        for (var y = 0; y < matrix.Height; y++)
            for (var x = 0; x < matrix.Width; x++)
                pixels[y * matrix.Width + x] = matrix[x, y] ? Foreground : Background;
        var bitmap = new SKBitmap(matrix.Width, matrix.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
        bitmap.Pixels = pixels;
        return bitmap;
    }
}
