// Part of the stand-in for the Grasshopper SDK: a component's box on the canvas.
using System.Drawing;
using Grasshopper.GUI.Canvas;

namespace Grasshopper.Kernel.Attributes
{
    public class GH_ComponentAttributes
    {
        public GH_ComponentAttributes(IGH_Component owner) { Owner = owner; }

        public IGH_Component Owner { get; }
        public RectangleF Bounds { get; set; } = new RectangleF(0, 0, 120, 80);

        public void RenderToCanvas(GH_Canvas canvas, GH_CanvasChannel channel) => Render(canvas, canvas.Graphics, channel);

        protected virtual void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            // This only fills and outlines a gray box on the Objects channel, while Grasshopper
            // draws the full component with its name and parameters.
            if (channel != GH_CanvasChannel.Objects) return;
            graphics.FillRectangle(Brushes.LightGray, Bounds);
            graphics.DrawRectangle(Pens.Black, Bounds.X, Bounds.Y, Bounds.Width, Bounds.Height);
        }
    }
}
