/* Stand-in for UI Toolkit mesh generation: MeshGenerationContext, Painter2D, MeshWriteData and
   Vertex. Nothing is drawn; the context records each painter call and allocation as a line of text
   in Ops (not in Unity), and each MeshWriteData counts the vertices and indices written, so tests
   can read what an element's generateVisualContent painted (VisualElement.LastPaint). */
using System.Collections.Generic;
using System.Globalization;

namespace UnityEngine.UIElements
{
    public enum LineJoin { Miter, Bevel, Round }
    public enum LineCap { Butt, Round }
    public enum ArcDirection { Clockwise, CounterClockwise }
    public enum FillRule { NonZero, OddEven }

    public struct Vertex
    {
        public const float nearZ = -1f;
        public Vector3 position;
        public Color32 tint;
        public Vector2 uv;
    }

    public class MeshGenerationContext
    {
        public VisualElement visualElement { get; }
        public Painter2D painter2D { get; }
        public List<string> Ops { get; } = new List<string>();
        public List<MeshWriteData> Meshes { get; } = new List<MeshWriteData>();

        internal MeshGenerationContext(VisualElement element)
        {
            visualElement = element;
            painter2D = new Painter2D(Ops);
        }

        /// <summary>
        /// This only records the call, naming the texture if one is given; the MeshWriteData it
        /// returns has no vertex or index buffers, while Unity's writes into the element's mesh.
        /// </summary>
        public MeshWriteData Allocate(int vertexCount, int indexCount, Texture texture = null)
        {
            Ops.Add("Allocate(" + vertexCount + ", " + indexCount + (texture is null ? "" : ", " + texture.name) + ")");
            var md = new MeshWriteData(vertexCount, indexCount);
            Meshes.Add(md);
            return md;
        }

        internal static string F(float v) => v.ToString("0.###", CultureInfo.InvariantCulture);
        internal static string F(Vector2 v) => "(" + F(v.x) + ", " + F(v.y) + ")";
        internal static string F(Color c) => "rgba(" + F(c.r) + ", " + F(c.g) + ", " + F(c.b) + ", " + F(c.a) + ")";
    }

    public class MeshWriteData
    {
        public int vertexCount { get; }
        public int indexCount { get; }
        public int VerticesWritten { get; private set; }
        public int IndicesWritten { get; private set; }

        internal MeshWriteData(int vertexCount, int indexCount) { this.vertexCount = vertexCount; this.indexCount = indexCount; }

        /// <summary>
        /// Each call only raises a count: the vertex or index itself is dropped and nothing limits
        /// writes to vertexCount or indexCount, while Unity stores each one in the allocated mesh.
        /// </summary>
        public void SetNextVertex(Vertex vertex) { VerticesWritten++; }
        public void SetNextIndex(ushort index) { IndicesWritten++; }
    }

    public class Painter2D
    {
        readonly List<string> ops;
        Color fill = Color.white, stroke = Color.black;
        float width = 1f;
        LineCap cap;
        LineJoin join;

        internal Painter2D(List<string> ops) { this.ops = ops; }

        public Color fillColor { get => fill; set { fill = value; ops.Add("fillColor=" + MeshGenerationContext.F(value)); } }
        public Color strokeColor { get => stroke; set { stroke = value; ops.Add("strokeColor=" + MeshGenerationContext.F(value)); } }
        public float lineWidth { get => width; set { width = value; ops.Add("lineWidth=" + MeshGenerationContext.F(value)); } }
        public LineCap lineCap { get => cap; set { cap = value; ops.Add("lineCap=" + value); } }
        public LineJoin lineJoin { get => join; set { join = value; ops.Add("lineJoin=" + value); } }

        public void BeginPath() => ops.Add("BeginPath");
        public void ClosePath() => ops.Add("ClosePath");
        public void MoveTo(Vector2 pos) => ops.Add("MoveTo" + MeshGenerationContext.F(pos));
        public void LineTo(Vector2 pos) => ops.Add("LineTo" + MeshGenerationContext.F(pos));
        public void Stroke() => ops.Add("Stroke");
        public void Fill(FillRule fillRule = FillRule.NonZero) => ops.Add("Fill(" + fillRule + ")");

        public void Arc(Vector2 center, float radius, Angle startAngle, Angle endAngle, ArcDirection direction = ArcDirection.Clockwise) =>
            ops.Add("Arc(" + MeshGenerationContext.F(center) + ", " + MeshGenerationContext.F(radius) + ", "
                + MeshGenerationContext.F(startAngle.value) + ", " + MeshGenerationContext.F(endAngle.value) + ", " + direction + ")");
    }
}
