// Stand-in for SignaturePad.Forms: a signature pad that keeps strokes as data and renders them to a real PNG (headless).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : ContentView
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);
        public static readonly BindableProperty SignatureLineColorProperty = BindableProperty.Create(nameof(SignatureLineColor), typeof(Color), typeof(SignaturePadView), Color.Gray);
        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), default(string));
        public static readonly BindableProperty CaptionTextColorProperty = BindableProperty.Create(nameof(CaptionTextColor), typeof(Color), typeof(SignaturePadView), Color.Gray);
        public static readonly BindableProperty PromptTextProperty = BindableProperty.Create(nameof(PromptText), typeof(string), typeof(SignaturePadView), default(string));
        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), default(string));
        public static readonly BindableProperty ClearTextColorProperty = BindableProperty.Create(nameof(ClearTextColor), typeof(Color), typeof(SignaturePadView), Color.Gray);

        /// <summary>
        /// These strokes are private in this stub. The library's SignaturePadView exposes the
        /// drawing through its public Strokes and Points properties.
        /// </summary>
        private readonly List<Point[]> strokes = new List<Point[]>();

        public event EventHandler StrokeCompleted;

        public event EventHandler Cleared;

        public Color StrokeColor
        {
            get => (Color)GetValue(StrokeColorProperty);
            set => SetValue(StrokeColorProperty, value);
        }

        public float StrokeWidth
        {
            get => (float)GetValue(StrokeWidthProperty);
            set => SetValue(StrokeWidthProperty, value);
        }

        public Color SignatureLineColor
        {
            get => (Color)GetValue(SignatureLineColorProperty);
            set => SetValue(SignatureLineColorProperty, value);
        }

        public string CaptionText
        {
            get => (string)GetValue(CaptionTextProperty);
            set => SetValue(CaptionTextProperty, value);
        }

        public Color CaptionTextColor
        {
            get => (Color)GetValue(CaptionTextColorProperty);
            set => SetValue(CaptionTextColorProperty, value);
        }

        public string PromptText
        {
            get => (string)GetValue(PromptTextProperty);
            set => SetValue(PromptTextProperty, value);
        }

        public string ClearText
        {
            get => (string)GetValue(ClearTextProperty);
            set => SetValue(ClearTextProperty, value);
        }

        public Color ClearTextColor
        {
            get => (Color)GetValue(ClearTextColorProperty);
            set => SetValue(ClearTextColorProperty, value);
        }

        public bool IsBlank => strokes.Count == 0;

        /// <summary>The user's finger: adds one stroke (in view coordinates).</summary>
        public void Draw(IEnumerable<Point> stroke)
        {
            var points = stroke?.ToArray() ?? Array.Empty<Point>();
            if (points.Length == 0)
            {
                return;
            }
            strokes.Add(points);
            OnPropertyChanged(nameof(IsBlank));
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            strokes.Clear();
            OnPropertyChanged(nameof(IsBlank));
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        public Task<Stream> GetImageStreamAsync(SignatureImageFormat imageFormat)
        {
            // Only PNG is produced here, and Jpeg throws NotSupportedException. The library's
            // GetImageStreamAsync also encodes a JPEG when asked for SignatureImageFormat.Jpeg.
            if (imageFormat != SignatureImageFormat.Png)
            {
                throw new NotSupportedException("Only PNG images are produced.");
            }
            if (IsBlank)
            {
                return Task.FromResult<Stream>(null);
            }
            var background = BackgroundColor;
            if (background.A <= 0)
            {
                background = Color.White;
            }
            byte[] png = SignatureRenderer.Render(strokes, StrokeColor, background, Math.Max(1f, StrokeWidth));
            return Task.FromResult<Stream>(new MemoryStream(png));
        }
    }

    internal static class SignatureRenderer
    {
        private const int MaxSide = 1000;

        public static byte[] Render(IList<Point[]> strokes, Color stroke, Color background, float strokeWidth)
        {
            var all = strokes.SelectMany(s => s).ToList();
            double pad = strokeWidth + 2;
            double minX = all.Min(p => p.X) - pad, minY = all.Min(p => p.Y) - pad;
            double maxX = all.Max(p => p.X) + pad, maxY = all.Max(p => p.Y) + pad;
            double scale = Math.Min(1.0, MaxSide / Math.Max(maxX - minX, maxY - minY));
            int width = Math.Max(1, (int)Math.Ceiling((maxX - minX) * scale));
            int height = Math.Max(1, (int)Math.Ceiling((maxY - minY) * scale));

            var pixels = new byte[width * height * 4];
            byte[] bg = ToRgba(background), fg = ToRgba(stroke);
            for (int i = 0; i < pixels.Length; i += 4)
            {
                Buffer.BlockCopy(bg, 0, pixels, i, 4);
            }

            double radius = Math.Max(0.5, strokeWidth * scale / 2);
            foreach (var s in strokes)
            {
                for (int i = 0; i < s.Length; i++)
                {
                    var a = s[i];
                    var b = i + 1 < s.Length ? s[i + 1] : s[i];
                    double x0 = (a.X - minX) * scale, y0 = (a.Y - minY) * scale;
                    double x1 = (b.X - minX) * scale, y1 = (b.Y - minY) * scale;
                    int steps = Math.Max(1, (int)Math.Ceiling(Math.Max(Math.Abs(x1 - x0), Math.Abs(y1 - y0)) * 2));
                    for (int k = 0; k <= steps; k++)
                    {
                        double t = (double)k / steps;
                        Stamp(pixels, width, height, x0 + (x1 - x0) * t, y0 + (y1 - y0) * t, radius, fg);
                    }
                }
            }
            return Png.Encode(width, height, pixels);
        }

        private static void Stamp(byte[] pixels, int width, int height, double cx, double cy, double r, byte[] color)
        {
            int x0 = (int)Math.Floor(cx - r), x1 = (int)Math.Ceiling(cx + r);
            int y0 = (int)Math.Floor(cy - r), y1 = (int)Math.Ceiling(cy + r);
            for (int y = Math.Max(0, y0); y <= Math.Min(height - 1, y1); y++)
            {
                for (int x = Math.Max(0, x0); x <= Math.Min(width - 1, x1); x++)
                {
                    double dx = x + 0.5 - cx, dy = y + 0.5 - cy;
                    if (dx * dx + dy * dy <= r * r + 0.25)
                    {
                        Buffer.BlockCopy(color, 0, pixels, (y * width + x) * 4, 4);
                    }
                }
            }
        }

        private static byte[] ToRgba(Color c)
        {
            static byte B(double v) => (byte)Math.Round(Math.Min(1, Math.Max(0, v)) * 255);
            return new[] { B(c.R), B(c.G), B(c.B), B(c.A) };
        }
    }

    /// <summary>Minimal PNG writer: 8-bit RGBA, no filtering, one IDAT chunk.</summary>
    internal static class Png
    {
        private static readonly uint[] CrcTable = Enumerable.Range(0, 256).Select(n =>
        {
            uint c = (uint)n;
            for (int k = 0; k < 8; k++)
            {
                c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
            }
            return c;
        }).ToArray();

        public static byte[] Encode(int width, int height, byte[] rgba)
        {
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                for (int y = 0; y < height; y++)
                {
                    z.WriteByte(0);
                    z.Write(rgba, y * width * 4, width * 4);
                }
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
            var header = new byte[13];
            WriteInt(header, 0, (uint)width);
            WriteInt(header, 4, (uint)height);
            header[8] = 8;  // bit depth
            header[9] = 6;  // colour type RGBA
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[12 + data.Length];
            WriteInt(buf, 0, (uint)data.Length);
            for (int i = 0; i < 4; i++)
            {
                buf[4 + i] = (byte)type[i];
            }
            Buffer.BlockCopy(data, 0, buf, 8, data.Length);
            uint crc = 0xFFFFFFFFu;
            for (int i = 4; i < 8 + data.Length; i++)
            {
                crc = CrcTable[(crc ^ buf[i]) & 0xFF] ^ (crc >> 8);
            }
            WriteInt(buf, 8 + data.Length, crc ^ 0xFFFFFFFFu);
            s.Write(buf, 0, buf.Length);
        }

        private static void WriteInt(byte[] b, int offset, uint v)
        {
            b[offset] = (byte)(v >> 24);
            b[offset + 1] = (byte)(v >> 16);
            b[offset + 2] = (byte)(v >> 8);
            b[offset + 3] = (byte)v;
        }
    }
}
