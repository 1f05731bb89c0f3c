using System.Windows;
using System.Windows.Media;

namespace BLL.XPSOpt
{
    /// <summary>
    /// Eine Druckseite: DrawingVisual mit Seitendaten im zugehörigen TDrawingContext.
    /// </summary>
    public class TDrawingVisual
    {
        /// <summary>
        /// Each wrapper owns one visual. A new RenderOpen replaces everything drawn before.
        /// </summary>
        private readonly DrawingVisual _visual = new DrawingVisual();

        public Vector Offset
        {
            get { return _visual.Offset; }
            set { _visual.Offset = value; }
        }

        public TDrawingContext RenderOpen()
        {
            // The drawing reaches the visual only after the returned context's c has been closed.
            return new TDrawingContext(_visual.RenderOpen());
        }

        public Visual GetCurrent()
        {
            return _visual;
        }
    }

    /// <summary>
    /// DrawingContext (c) einer Seite mit Gruppe und Seitennummern für die Fußzeile.
    /// </summary>
    public class TDrawingContext
    {
        public TDrawingContext(DrawingContext dc)
        {
            c = dc;
        }

        public DrawingContext c { get; private set; }

        public string Group { get; set; }
        /// <summary>
        /// Nullable so a page can have no page number.
        /// </summary>
        public int? PageNum { get; set; }
        public int? PageNumFrom { get; set; }

        public void DrawText(FormattedText ft, Point p)
        {
            c.DrawText(ft, p);
        }

        public void DrawLine(Pen pen, Point p0, Point p1)
        {
            c.DrawLine(pen, p0, p1);
        }

        /// <summary>
        /// Every PushTransform needs a matching Pop on the same context before c is closed.
        /// </summary>
        public void PushTransform(Transform t)
        {
            c.PushTransform(t);
        }

        public void Pop()
        {
            c.Pop();
        }
    }
}
