// Part of the stand-in for Rhino's RhinoCommon: document objects, their attributes, layers, groups and blocks.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
    public enum ObjectLinetypeSource { LinetypeFromLayer, LinetypeFromObject, LinetypeFromParent }
    public enum ObjectPlotWeightSource { PlotWeightFromLayer, PlotWeightFromObject, PlotWeightFromParent }

    public class ObjectAttributes
    {
        public int LayerIndex { get; set; }
        public string Name { get; set; } = "";
        public int LinetypeIndex { get; set; } = -1;
        public ObjectLinetypeSource LinetypeSource { get; set; }
        public double PlotWeight { get; set; }
        public ObjectPlotWeightSource PlotWeightSource { get; set; }
        public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
    }

    public class RhinoObject
    {
        bool selected;
        internal readonly List<int> GroupIndices = new List<int>();
        internal RhinoObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes?.Duplicate() ?? new ObjectAttributes();
        }

        public Guid Id { get; } = Guid.NewGuid();
        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
        /// <summary>
        /// checkSubObjects is ignored here, and only 0 or 1 come back, while Rhino can also report
        /// 2 for a persistent selection and 3 when only sub-objects are selected.
        /// </summary>
        public int IsSelected(bool checkSubObjects) => selected ? 1 : 0;
        /// <summary>
        /// Always returns 1, even when turning the selection off, while Rhino's Select returns the
        /// object's new selection state, which is 0 after it is unselected.
        /// </summary>
        public int Select(bool on) { selected = on; return 1; }
    }

    /// <summary>A block instance: its definition placed by a transform.</summary>
    public class InstanceObject : RhinoObject
    {
        internal InstanceObject(InstanceDefinition definition, Transform xform, ObjectAttributes attributes) : base(null, attributes)
        {
            InstanceDefinition = definition;
            InstanceXform = xform;
        }
        public InstanceDefinition InstanceDefinition { get; }
        public Transform InstanceXform { get; }
    }

    public class Layer
    {
        public int Index { get; internal set; }
        public string Name { get; set; }
        public Color Color { get; set; }
    }

    public class Group
    {
        internal Group(string name, int index) { Name = name; Index = index; }
        public string Name { get; set; }
        public int Index { get; }
    }

    /// <summary>A block definition; its objects are kept relative to its base point.</summary>
    public class InstanceDefinition
    {
        List<RhinoObject> objects = new List<RhinoObject>();
        internal InstanceDefinition(string name, int index) { Name = name; Index = index; }

        public string Name { get; }
        public int Index { get; }
        public Guid Id { get; } = Guid.NewGuid();

        internal void SetGeometry(IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes, Transform xform)
        {
            var attrs = attributes?.ToList() ?? new List<ObjectAttributes>();
            objects = geometry.Where(g => g != null).Select((g, i) =>
            {
                var copy = g.Duplicate();
                if (!xform.IsIdentity) copy.Transform(xform);
                return new RhinoObject(copy, i < attrs.Count ? attrs[i] : null);
            }).ToList();
        }
    }
}
