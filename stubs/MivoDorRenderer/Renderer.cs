// Stand-in for the add-in's 3D renderer (MivoDorRenderer.dll): keeps the meshes with their colour,
// transparency, visibility, picking and selection, draws the displayed ones in plan (top view) in
// the Windows Forms control whose handle it is given, and turns a left click there into
// ObjectClicked with the id of the picked mesh.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;

namespace MivoDorRenderer
{
    /// <summary>Raised with the id (Mesh.SetId) of the mesh under a click.</summary>
    public delegate void ObjectClickedEventHandler(int inObjectId);

    /// <summary>
    /// Draws meshes in plan in a control: X to the right, Y up, the displayed meshes fitted to the
    /// control with a margin. Meshes are known by their id; calls with an unknown id do nothing.
    /// </summary>
    public class Renderer
    {
        const int cMargin = 20;
        const double cPickTolerance = 5.0;
        static readonly Color sBackground = Color.FromArgb(46, 50, 58);

        readonly Control mControl;
        int mWidth, mHeight;
        readonly List<Mesh> mMeshes = new List<Mesh>();

        /// <summary>
        /// A left click on a displayed, pickable mesh: the one whose triangles (in plan) contain
        /// the point, the topmost drawn first; else the one with the nearest contour segment (or
        /// triangle edge) within a few pixels. No event when nothing is there.
        /// </summary>
        public event ObjectClickedEventHandler ObjectClicked;

        /// <summary>Draws into the control of this window handle, of the given size.</summary>
        public Renderer(IntPtr handle, int width, int height)
        {
            mWidth = width;
            mHeight = height;
            mControl = Control.FromHandle(handle);
            if (mControl != null)
            {
                mControl.Paint += OnPaint;
                mControl.MouseClick += OnMouseClick;
                mControl.Resize += (s, e) => mControl.Invalidate();
            }
        }

        #region Meshes and their state

        /// <summary>Adds a mesh (displayed, pickable); it replaces a mesh of the same id.</summary>
        public void AddMesh(Mesh inMesh)
        {
            if (inMesh == null || mMeshes.Contains(inMesh))
            {
                return;
            }
            int i = mMeshes.FindIndex(m => m.Id == inMesh.Id);
            if (i >= 0)
            {
                mMeshes[i] = inMesh;
            }
            else
            {
                mMeshes.Add(inMesh);
            }
            Invalidate();
        }

        /// <summary>The mesh of this id, or null.</summary>
        public Mesh GetMesh(int inId)
        {
            return mMeshes.Find(m => m.Id == inId);
        }

        /// <summary>Takes the new geometry of a mesh (added if the renderer does not hold it).</summary>
        public void UpdateMesh(Mesh inMesh)
        {
            AddMesh(inMesh);
            Invalidate();
        }

        /// <summary>Shows or hides a mesh.</summary>
        public void Display(int inId, bool inDisplay)
        {
            Apply(inId, m => m.Displayed = inDisplay);
        }

        /// <summary>
        /// Whether a mesh takes part in picking. Every caller passes true for what it shows or
        /// makes opaque and false for what it hides or makes transparent, so true means pickable.
        /// </summary>
        public void SetMeshExcludeFromPicking(int inId, bool inPickable)
        {
            Apply(inId, m => m.Pickable = inPickable);
        }

        /// <summary>Sets a mesh's colour (components 0..1, clamped); its alpha stays.</summary>
        public void SetMeshColor(int inId, double r, double g, double b)
        {
            Apply(inId, m => { m.R = r; m.G = g; m.B = b; });
        }

        /// <summary>Sets a mesh's alpha, as the fourth component of SetGlobalColor (1 is opaque).</summary>
        public void SetMeshTransparency(int inId, double inAlpha)
        {
            Apply(inId, m => m.Alpha = inAlpha);
        }

        /// <summary>
        /// Selects (outlines in the colour r,g,b with this line width) or deselects a mesh;
        /// inExclusive first clears every other selection.
        /// </summary>
        public void Select(int inId, bool inSelect, double r, double g, double b, double inWidth, bool inExclusive)
        {
            if (inExclusive)
            {
                ClearSelection();
            }
            Apply(inId, m =>
            {
                m.Selected = inSelect;
                m.SelR = r;
                m.SelG = g;
                m.SelB = b;
                m.SelWidth = inWidth;
            });
        }

        /// <summary>Deselects every mesh.</summary>
        public void ClearSelection()
        {
            foreach (Mesh m in mMeshes)
            {
                m.Selected = false;
            }
            Invalidate();
        }

        /// <summary>Asks the control to redraw.</summary>
        public void Render()
        {
            Invalidate();
        }

        /// <summary>Asks the control to redraw (the drawing is double-buffered anyway).</summary>
        public void SwapOpenGLBuffers()
        {
            Invalidate();
        }

        void Apply(int inId, Action<Mesh> inAction)
        {
            foreach (Mesh m in mMeshes)
            {
                if (m.Id == inId)
                {
                    inAction(m);
                }
            }
            Invalidate();
        }

        void Invalidate()
        {
            if (mControl != null && !mControl.IsDisposed)
            {
                mControl.Invalidate();
            }
        }

        #endregion

        #region View

        /// <summary>Plan-to-pixel mapping fitted to the displayed meshes.</summary>
        class View
        {
            public double Scale = 1, MidX, MidY, CenterX, CenterY;

            public PointF ToPixel(double[] p)
            {
                return new PointF((float)(CenterX + (p[0] - MidX) * Scale), (float)(CenterY - (p[1] - MidY) * Scale));
            }
        }

        Size ClientSize()
        {
            if (mControl != null && !mControl.IsDisposed && mControl.ClientSize.Width > 0)
            {
                return mControl.ClientSize;
            }
            return new Size(Math.Max(1, mWidth), Math.Max(1, mHeight));
        }

        View ComputeView(List<Mesh> inShown, Size inSize)
        {
            double minX = double.MaxValue, minY = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
            foreach (double[] p in inShown.SelectMany(m => m.AllPoints()))
            {
                minX = Math.Min(minX, p[0]);
                maxX = Math.Max(maxX, p[0]);
                minY = Math.Min(minY, p[1]);
                maxY = Math.Max(maxY, p[1]);
            }
            View v = new View { CenterX = inSize.Width / 2.0, CenterY = inSize.Height / 2.0 };
            if (minX > maxX)
            {
                return v;
            }
            double w = Math.Max(1, inSize.Width - 2 * cMargin), h = Math.Max(1, inSize.Height - 2 * cMargin);
            double dx = maxX - minX, dy = maxY - minY;
            v.Scale = (dx < 1e-9 && dy < 1e-9) ? 1.0 : Math.Min(dx < 1e-9 ? double.MaxValue : w / dx, dy < 1e-9 ? double.MaxValue : h / dy);
            v.MidX = (minX + maxX) / 2;
            v.MidY = (minY + maxY) / 2;
            return v;
        }

        /// <summary>
        /// Displayed meshes, bottom first: by highest Z (to the hundredth of a unit), then the
        /// larger plan extent first, so beams and columns come over the floor at their level.
        /// </summary>
        List<Mesh> DrawOrder()
        {
            return mMeshes.Where(m => m.Displayed && m.AllPoints().Any())
                .OrderBy(m => Math.Round(m.AllPoints().Max(p => p[2]) * 100))
                .ThenByDescending(m => PlanArea(m))
                .ToList();
        }

        static double PlanArea(Mesh m)
        {
            double minX = m.AllPoints().Min(p => p[0]), maxX = m.AllPoints().Max(p => p[0]);
            double minY = m.AllPoints().Min(p => p[1]), maxY = m.AllPoints().Max(p => p[1]);
            return (maxX - minX) * (maxY - minY);
        }

        /// <summary>Triangles in pixels, leaving out those seen edge-on (vertical faces).</summary>
        static List<PointF[]> PixelTriangles(Mesh m, View v)
        {
            List<PointF[]> result = new List<PointF[]>();
            foreach (double[][] t in m.ValidTriangles())
            {
                PointF[] p = { v.ToPixel(t[0]), v.ToPixel(t[1]), v.ToPixel(t[2]) };
                if (Math.Abs(Cross(p[0], p[1], p[2])) > 1e-3)
                {
                    result.Add(p);
                }
            }
            return result;
        }

        /// <summary>Line segments in pixels: the contour pairs, else the triangle edges.</summary>
        static List<PointF[]> PixelSegments(Mesh m, View v, List<PointF[]> inTriangles)
        {
            List<PointF[]> result = new List<PointF[]>();
            for (int i = 0; i + 1 < m.ContourVertices.Count; i += 2)
            {
                result.Add(new[] { v.ToPixel(m.ContourVertices[i]), v.ToPixel(m.ContourVertices[i + 1]) });
            }
            if (m.ContourVertices.Count % 2 == 1)
            {
                PointF p = v.ToPixel(m.ContourVertices[m.ContourVertices.Count - 1]);
                result.Add(new[] { p, p });
            }
            if (m.ContourVertices.Count == 0)
            {
                foreach (PointF[] t in inTriangles)
                {
                    result.Add(new[] { t[0], t[1] });
                    result.Add(new[] { t[1], t[2] });
                    result.Add(new[] { t[2], t[0] });
                }
            }
            return result;
        }

        static double Cross(PointF a, PointF b, PointF c)
        {
            return (double)(b.X - a.X) * (c.Y - a.Y) - (double)(b.Y - a.Y) * (c.X - a.X);
        }

        static int Channel(double c)
        {
            // A colour computed from an empty range (0/0) is NaN, which a GPU takes as 0.
            if (double.IsNaN(c))
            {
                return 0;
            }
            return (int)Math.Round(255 * Math.Max(0.0, Math.Min(1.0, c)));
        }

        #endregion

        #region Drawing

        void OnPaint(object sender, PaintEventArgs e)
        {
            Size size = ClientSize();
            List<Mesh> order = DrawOrder();
            View v = ComputeView(order, size);
            using (Bitmap buffer = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb))
            using (Bitmap layer = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(buffer))
            {
                g.Clear(sBackground);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                foreach (Mesh m in order)
                {
                    DrawMesh(g, layer, m, v);
                }
                foreach (Mesh m in order.Where(x => x.Selected))
                {
                    Color c = Color.FromArgb(Channel(m.SelR), Channel(m.SelG), Channel(m.SelB));
                    using (Pen pen = new Pen(c, (float)Math.Max(2.0, m.SelWidth)))
                    {
                        foreach (PointF[] s in PixelSegments(m, v, PixelTriangles(m, v)))
                        {
                            g.DrawLine(pen, s[0], s[1]);
                        }
                    }
                }
                e.Graphics.DrawImageUnscaled(buffer, 0, 0);
            }
        }

        /// <summary>
        /// Fills the triangles with the mesh colour at its alpha (a translucent mesh is first drawn
        /// opaque-copied into a layer so that overlapping faces do not add up), then its contours.
        /// </summary>
        void DrawMesh(Graphics g, Bitmap inLayer, Mesh m, View v)
        {
            int alpha = Channel(m.Alpha);
            Color fill = Color.FromArgb(alpha, Channel(m.R), Channel(m.G), Channel(m.B));
            List<PointF[]> triangles = PixelTriangles(m, v);
            if (triangles.Count > 0 && alpha > 0)
            {
                if (alpha == 255)
                {
                    using (Brush brush = new SolidBrush(fill))
                    {
                        foreach (PointF[] t in triangles)
                        {
                            g.FillPolygon(brush, t);
                        }
                    }
                }
                else
                {
                    RectangleF box = RectangleF.FromLTRB(triangles.Min(t => t.Min(p => p.X)), triangles.Min(t => t.Min(p => p.Y)),
                        triangles.Max(t => t.Max(p => p.X)), triangles.Max(t => t.Max(p => p.Y)));
                    Rectangle rect = Rectangle.Intersect(Rectangle.FromLTRB((int)box.Left - 2, (int)box.Top - 2, (int)box.Right + 3, (int)box.Bottom + 3),
                        new Rectangle(0, 0, inLayer.Width, inLayer.Height));
                    if (rect.Width > 0 && rect.Height > 0)
                    {
                        using (Graphics lg = Graphics.FromImage(inLayer))
                        using (Brush brush = new SolidBrush(fill))
                        {
                            lg.SetClip(rect);
                            lg.CompositingMode = CompositingMode.SourceCopy;
                            lg.Clear(Color.Transparent);
                            foreach (PointF[] t in triangles)
                            {
                                lg.FillPolygon(brush, t);
                            }
                        }
                        g.DrawImage(inLayer, rect, rect, GraphicsUnit.Pixel);
                    }
                }
            }

            double shade = triangles.Count > 0 ? 0.55 : 1.0;
            Color line = Color.FromArgb(triangles.Count > 0 ? alpha : 255, Channel(m.R * shade), Channel(m.G * shade), Channel(m.B * shade));
            using (Pen pen = new Pen(line, 1f))
            {
                for (int i = 0; i + 1 < m.ContourVertices.Count; i += 2)
                {
                    PointF a = v.ToPixel(m.ContourVertices[i]), b = v.ToPixel(m.ContourVertices[i + 1]);
                    if (a != b)
                    {
                        g.DrawLine(pen, a, b);
                    }
                }
            }
        }

        #endregion

        #region Picking

        void OnMouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            Mesh m = Pick(e.X, e.Y);
            if (m != null && ObjectClicked != null)
            {
                ObjectClicked(m.Id);
            }
        }

        /// <summary>The displayed, pickable mesh under a pixel of the control, or null.</summary>
        Mesh Pick(int x, int y)
        {
            List<Mesh> order = DrawOrder().Where(m => m.Pickable).ToList();
            View v = ComputeView(DrawOrder(), ClientSize());
            PointF q = new PointF(x, y);

            for (int i = order.Count - 1; i >= 0; i--)
            {
                foreach (PointF[] t in PixelTriangles(order[i], v))
                {
                    double c1 = Cross(t[0], t[1], q), c2 = Cross(t[1], t[2], q), c3 = Cross(t[2], t[0], q);
                    if ((c1 >= 0 && c2 >= 0 && c3 >= 0) || (c1 <= 0 && c2 <= 0 && c3 <= 0))
                    {
                        return order[i];
                    }
                }
            }

            Mesh best = null;
            double bestDistance = cPickTolerance;
            for (int i = order.Count - 1; i >= 0; i--)
            {
                foreach (PointF[] s in PixelSegments(order[i], v, PixelTriangles(order[i], v)))
                {
                    double d = SegmentDistance(q, s[0], s[1]);
                    if (d < bestDistance)
                    {
                        bestDistance = d;
                        best = order[i];
                    }
                }
            }
            return best;
        }

        static double SegmentDistance(PointF p, PointF a, PointF b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, len2 = dx * dx + dy * dy;
            double t = len2 < 1e-12 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2));
            double ex = a.X + t * dx - p.X, ey = a.Y + t * dy - p.Y;
            return Math.Sqrt(ex * ex + ey * ey);
        }

        #endregion
    }
}
