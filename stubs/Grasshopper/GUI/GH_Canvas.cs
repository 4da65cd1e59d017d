// Part of the stand-in for the Grasshopper SDK: the canvas a host draws components on.
using System.Drawing;

namespace Grasshopper.GUI.Canvas
{
    public enum GH_CanvasChannel { Groups, Wires, Objects, Overlay }

    public class GH_Canvas
    {
        public GH_Canvas(Graphics graphics) { Graphics = graphics; }
        public Graphics Graphics { get; }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public static class GH_GraphicsExtensions
    {
        /// <summary>Outlines a canvas rectangle given in float coordinates, as component bounds are.</summary>
        public static void DrawRectangle(this Graphics graphics, Pen pen, RectangleF rect) =>
            graphics.DrawRectangle(pen, rect.X, rect.Y, rect.Width, rect.Height);
    }
}
