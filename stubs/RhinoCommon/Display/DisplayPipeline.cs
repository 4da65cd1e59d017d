// Part of the stand-in for Rhino's RhinoCommon: the viewport drawing pipeline, recording what is drawn.
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
    public class DisplayPipeline
    {
        public List<(Line Line, Color Color)> Arrows { get; } = new List<(Line, Color)>();
        public void DrawArrow(Line line, Color color) => Arrows.Add((line, color));
    }
}
