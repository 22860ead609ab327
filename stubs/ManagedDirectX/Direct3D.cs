// Stand-in for Managed DirectX's Direct3D and D3DX: a plain stand-in, not a renderer. A device
// clears a back buffer of its control's size, draws Font text into it with System.Drawing and
// shows it on Present; meshes, sprites, primitives and effects draw nothing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public enum DeviceType { Hardware = 1 }
    [Flags] public enum CreateFlags { MultiThreaded = 0x4, HardwareVertexProcessing = 0x40 }
    public enum MultiSampleType { None = 0, NonMaskable = 1, TwoSamples = 2, ThreeSamples = 3, FourSamples = 4, EightSamples = 8 }
    public enum SwapEffect { Discard = 1 }
    public enum DepthFormat { D16 = 80 }
    public enum Format { X8R8G8B8 = 22 }
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }
    public enum FillMode { Point = 1, WireFrame = 2, Solid = 3 }
    public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }
    public enum Blend { One = 2, SourceColor = 3, InvSourceColor = 4, SourceAlpha = 5, InvSourceAlpha = 6, DestinationAlpha = 7 }
    public enum TextureFilter { Anisotropic = 3 }
    public enum PrimitiveType { TriangleList = 4 }
    [Flags] public enum SpriteFlags { AlphaBlend = 16 }
    [Flags] public enum DrawTextFormat { None = 0, Center = 1, VerticalCenter = 4, WordBreak = 16, NoClip = 256 }
    public enum MeshFlags { Managed = 0x220 }
    public enum ShaderFlags { None = 0 }
    public enum FX { None = 0 }
    [Flags] public enum VertexFormats { Position = 2, Diffuse = 0x40, Texture1 = 0x100 }

    public class PresentParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public int BackBufferCount { get; set; }
        public Format BackBufferFormat { get; set; }
        public bool Windowed { get; set; }
        public MultiSampleType MultiSample { get; set; }
        public int MultiSampleQuality { get; set; }
        public SwapEffect SwapEffect { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
    }

    public struct DisplayMode
    {
        public Format Format;
    }

    public class AdapterInformation
    {
        public int Adapter { get { return 0; } }
        public DisplayMode CurrentDisplayMode { get { return new DisplayMode { Format = Format.X8R8G8B8 }; } }
    }

    public class AdapterListCollection
    {
        public AdapterInformation Default { get { return new AdapterInformation(); } }
    }

    public static class Manager
    {
        public static AdapterListCollection Adapters { get { return new AdapterListCollection(); } }
    }

    public static class Geometry
    {
        public static float DegreeToRadian(float degree) { return degree * (float)Math.PI / 180; }
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinZ, MaxZ;
    }

    public struct RasterStatus
    {
        public int ScanLine;
    }

    public struct Material
    {
        public Color Diffuse { get; set; }
        public Color Ambient { get; set; }
        public Color Emissive { get; set; }
    }

    public struct ExtendedMaterial
    {
        public Material Material3D { get; set; }
        public string TextureFilename { get; set; }
    }

    public class Transforms
    {
        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }
    }

    public class RenderStates
    {
        public FillMode FillMode { get; set; }
        public Cull CullMode { get; set; }
        public bool ZBufferEnable { get; set; }
        public bool ZBufferWriteEnable { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public Color BlendFactor { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
    }

    public class Sampler
    {
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MagFilter { get; set; }
        public TextureFilter MipFilter { get; set; }
    }

    public class SamplerStates
    {
        private readonly Sampler[] samplers = { new Sampler(), new Sampler(), new Sampler(), new Sampler() };
        public Sampler this[int index] { get { return samplers[index]; } }
    }

    public class Device : IDisposable
    {
        // One lock for all drawing: System.Drawing is not safe to use from several threads at once.
        internal static readonly object Drawing = new object();
        private readonly Control control;
        private bool disposed;
        internal Bitmap backBuffer;

        public Transforms Transform { get; } = new Transforms();
        public RenderStates RenderState { get; } = new RenderStates();
        public SamplerStates SamplerState { get; } = new SamplerStates();
        public Material Material { get; set; }
        public VertexFormats VertexFormat { get; set; }
        public Viewport Viewport { get; set; }
        /// <summary>
        /// ScanLine always reads 0 in this stub, unlike Direct3D, which reports the scan line being
        /// drawn.
        /// </summary>
        public RasterStatus RasterStatus { get { return new RasterStatus(); } }
        public bool Disposed { get { return disposed; } }
#pragma warning disable 67
        /// <summary>
        /// This event is never raised in this stub, unlike Managed DirectX, which raises it after
        /// the device is reset.
        /// </summary>
        public event EventHandler DeviceReset;
#pragma warning restore 67

        /// <summary>
        /// Every argument but the control is ignored, so no adapter or mode check is made and no
        /// back buffer is created here. Managed DirectX builds the device from the presentation
        /// parameters and throws when it cannot. In this stub the back buffer is made in Clear, at
        /// the size of the control's client area.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            control = renderWindow;
        }

        /// <summary>
        /// Fills the whole back buffer with the colour whatever the flags say, and ignores zdepth
        /// and stencil, unlike Direct3D, which clears only the targets named in flags.
        /// </summary>
        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil)
        {
            lock (Drawing)
            {
                if (disposed) return;
                Size size = control.ClientSize;
                if (backBuffer == null || backBuffer.Size != size)
                {
                    if (backBuffer != null) backBuffer.Dispose();
                    backBuffer = new Bitmap(Math.Max(1, size.Width), Math.Max(1, size.Height));
                    Viewport = new Viewport { Width = backBuffer.Width, Height = backBuffer.Height, MaxZ = 1 };
                }
                using (Graphics g = Graphics.FromImage(backBuffer)) g.Clear(color);
            }
        }

        /// <summary>
        /// BeginScene and EndScene do nothing in this stub, unlike Direct3D, where draw calls
        /// belong between them.
        /// </summary>
        public void BeginScene() { }

        public void EndScene() { }

        public void Present()
        {
            lock (Drawing)
            {
                if (disposed || backBuffer == null) return;
                using (Graphics g = control.CreateGraphics()) g.DrawImageUnscaled(backBuffer, 0, 0);
            }
        }

        public void SetTexture(int stage, Texture texture) { }

        /// <summary>
        /// Draws nothing, unlike Direct3D, which draws the primitives.
        /// </summary>
        public void DrawUserPrimitives(PrimitiveType primitiveType, int primitiveCount, object vertexStreamZeroData) { }

        public void Dispose()
        {
            lock (Drawing)
            {
                disposed = true;
                if (backBuffer != null) backBuffer.Dispose();
                backBuffer = null;
            }
        }
    }

    public class Texture
    {
        private readonly Dictionary<Guid, byte[]> privateData = new Dictionary<Guid, byte[]>();

        public void SetPrivateData(Guid guid, byte[] data) { privateData[guid] = data; }

        public byte[] GetPrivateData(Guid guid) { return privateData[guid]; }

        public void GenerateMipSubLevels() { }
    }

    public static class TextureLoader
    {
        /// <summary>
        /// A missing file still throws from the read, but the texture holds no image, unlike D3DX,
        /// which loads the picture into the texture.
        /// </summary>
        public static Texture FromFile(Device device, string srcFile)
        {
            File.ReadAllBytes(srcFile);
            return new Texture();
        }
    }

    public class Mesh
    {
        private static readonly string number = @"\s*([-+0-9.eE]+)\s*[;,]";

        /// <summary>Reads a text .x file: one material for each Material block, with its face colour and texture file.</summary>
        public static Mesh FromFile(string filename, MeshFlags options, Device device, out ExtendedMaterial[] materials)
        {
            List<ExtendedMaterial> found = new List<ExtendedMaterial>();
            // The returned mesh holds no geometry, and a binary .x file yields no materials,
            // unlike D3DX, which loads the vertices and reads binary files too.
            string pattern = @"\bMaterial\b[^{]*\{" + number + number + number + number + @"(?:[^{}]*TextureFilename\s*\{\s*""([^""]*)"")?";
            foreach (Match m in Regex.Matches(File.ReadAllText(filename), pattern))
            {
                Func<int, int> channel = i => (int)Math.Round(Math.Max(0, Math.Min(1, float.Parse(m.Groups[i].Value, CultureInfo.InvariantCulture))) * 255);
                Material material = new Material { Diffuse = Color.FromArgb(channel(4), channel(1), channel(2), channel(3)) };
                found.Add(new ExtendedMaterial { Material3D = material, TextureFilename = m.Groups[5].Success ? m.Groups[5].Value : null });
            }
            materials = found.ToArray();
            return new Mesh();
        }

        /// <summary>
        /// Returns a mesh with no geometry, unlike D3DX, which builds a sphere from the given
        /// radius, slices and stacks.
        /// </summary>
        public static Mesh Sphere(Device device, float radius, int slices, int stacks) { return new Mesh(); }

        public void ComputeNormals() { }

        public void DrawSubset(int attributeID) { }
    }

    public class Effect
    {
        private readonly string source;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private string technique;

        private Effect(string source) { this.source = source; }

        public static Effect FromFile(Device device, string sourceDataFile, object includeFile, ShaderFlags flags, object pool)
        {
            return new Effect(File.ReadAllText(sourceDataFile));
        }

        public string Technique
        {
            get { return technique; }
            set
            {
                if (!Regex.IsMatch(source, @"\btechnique\s+" + Regex.Escape(value) + @"\b")) throw new ArgumentException("The effect has no technique " + value);
                technique = value;
            }
        }

        public void SetValue(string parameter, object value) { values[parameter] = value; }

        /// <summary>Returns the number of passes in the effect.</summary>
        public int Begin(FX flags) { return Regex.Matches(source, @"\bpass\s+\w+").Count; }

        public void BeginPass(int pass) { }

        public void EndPass() { }

        public void End() { }
    }

    public class Sprite
    {
        public Sprite(Device device) { }

        public void Begin(SpriteFlags flags) { }

        public void End() { }

        public void Draw(Texture srcTexture, Rectangle srcRectangle, Vector3 center, Vector3 position, Color color) { }

        public void Draw2D(Texture srcTexture, Point rotationCenter, float rotationAngle, Point position, Color color) { }

        public void Draw2D(Texture srcTexture, Rectangle srcRectangle, Rectangle destinationRectangle, Point position, Color color) { }
    }

    public class Font
    {
        // Fonts stay referenced, so that the finalizer thread never frees one in System.Drawing
        // while another thread draws.
        private static readonly List<System.Drawing.Font> kept = new List<System.Drawing.Font>();
        private readonly Device device;
        private readonly System.Drawing.Font font;

        public Font(Device device, System.Drawing.Font font)
        {
            this.device = device;
            // A family the machine lacks is drawn in the plain sans-serif face, not in the face
            // the font matcher offers in its place (a symbol face on some machines).
            lock (Device.Drawing)
            {
                bool installed = string.Equals(font.Name, font.OriginalFontName, StringComparison.OrdinalIgnoreCase);
                this.font = installed ? font : new System.Drawing.Font(FontFamily.GenericSansSerif, font.Size, font.Style);
                kept.Add(font);
                kept.Add(this.font);
            }
        }

        public void DrawText(Sprite sprite, string text, Rectangle rect, DrawTextFormat format, Color color)
        {
            lock (Device.Drawing)
            {
                if (text == null || device.backBuffer == null) return;
                using (Graphics g = Graphics.FromImage(device.backBuffer))
                using (StringFormat sf = new StringFormat())
                using (Brush brush = new SolidBrush(color))
                {
                    if ((format & DrawTextFormat.Center) != 0) sf.Alignment = StringAlignment.Center;
                    if ((format & DrawTextFormat.VerticalCenter) != 0) sf.LineAlignment = StringAlignment.Center;
                    if ((format & DrawTextFormat.WordBreak) == 0) sf.FormatFlags |= StringFormatFlags.NoWrap;
                    g.DrawString(text, font, brush, rect, sf);
                }
            }
        }

        public void DrawText(Sprite sprite, string text, Point pos, Color color)
        {
            DrawText(sprite, text, new Rectangle(pos, new Size(4096, 4096)), DrawTextFormat.NoClip, color);
        }

        public void DrawText(Sprite sprite, string text, int x, int y, Color color)
        {
            DrawText(sprite, text, new Point(x, y), color);
        }
    }

    public struct CustomVertex
    {
        public struct PositionColoredTextured
        {
            public const VertexFormats Format = VertexFormats.Position | VertexFormats.Diffuse | VertexFormats.Texture1;
            public Vector3 Position;
            public int Color;
            public float Tu, Tv;

            public PositionColoredTextured(Vector3 position, int color, float u, float v)
            {
                Position = position;
                Color = color;
                Tu = u;
                Tv = v;
            }
        }
    }

    public static class ColorOperator
    {
        public static Color Lerp(Color c1, Color c2, float s)
        {
            Func<int, int, int> mix = (a, b) => (int)Math.Max(0, Math.Min(255, a + s * (b - a)));
            return Color.FromArgb(mix(c1.A, c2.A), mix(c1.R, c2.R), mix(c1.G, c2.G), mix(c1.B, c2.B));
        }
    }

    public class VertexBuffer { }

    public class Surface { }
}
