// Part of the stand-in for Rhino's RhinoCommon: the document's object, layer, group, block and view tables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.DocObjects.Tables
{
    /// <summary>Keeps a copy of each added geometry as a RhinoObject with its own attributes.</summary>
    public class ObjectTable : IEnumerable<RhinoObject>
    {
        readonly List<RhinoObject> objects = new List<RhinoObject>();
        public int Count => objects.Count;
        public IEnumerator<RhinoObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        Guid Keep(RhinoObject o) { objects.Add(o); return o.Id; }
        Guid Keep(GeometryBase copy, ObjectAttributes attributes) => copy == null ? Guid.Empty : Keep(new RhinoObject(copy, attributes));
        Guid KeepCopy(GeometryBase geometry, ObjectAttributes attributes) => Keep(geometry?.Duplicate(), attributes);

        public Guid Add(GeometryBase geometry, ObjectAttributes attributes) => KeepCopy(geometry, attributes);
        public Guid AddPoint(Point3d point, ObjectAttributes attributes = null) => point.IsValid ? Keep(new Rhino.Geometry.Point(point), attributes) : Guid.Empty;
        public Guid AddLine(Line line, ObjectAttributes attributes = null) => line.IsValid ? Keep(new LineCurve(line), attributes) : Guid.Empty;
        public Guid AddArc(Arc arc, ObjectAttributes attributes = null) => arc.IsValid ? Keep(new ArcCurve(arc), attributes) : Guid.Empty;
        public Guid AddCircle(Circle circle, ObjectAttributes attributes = null) => circle.IsValid ? Keep(new ArcCurve(circle), attributes) : Guid.Empty;
        public Guid AddBox(Box box, ObjectAttributes attributes = null) => box.IsValid ? Keep(box.ToBrep(), attributes) : Guid.Empty;
        public Guid AddCurve(Curve curve, ObjectAttributes attributes = null) => KeepCopy(curve, attributes);
        public Guid AddBrep(Brep brep, ObjectAttributes attributes = null) => KeepCopy(brep, attributes);
        public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes = null) => KeepCopy(extrusion, attributes);
        public Guid AddMesh(Mesh mesh, ObjectAttributes attributes = null) => KeepCopy(mesh, attributes);
        public Guid AddText(TextEntity text, ObjectAttributes attributes = null) => KeepCopy(text, attributes);
        public Guid AddLinearDimension(LinearDimension dimension, ObjectAttributes attributes = null) => KeepCopy(dimension, attributes);

        internal InstanceDefinitionTable Definitions;
        public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
        {
            var d = Definitions?.Get(instanceDefinitionIndex);
            return d == null ? Guid.Empty : Keep(new InstanceObject(d, instanceXform, attributes));
        }

        public RhinoObject FindId(Guid id) => objects.Find(o => o.Id == id);
        public bool Delete(Guid objectId, bool quiet) => objects.RemoveAll(o => o.Id == objectId) > 0;
        public int Delete(IEnumerable<Guid> objectIds, bool quiet) => objectIds.Count(id => Delete(id, quiet));
        public int Select(IEnumerable<Guid> objectIds) => objectIds.Count(id => FindId(id)?.Select(true) == 1);

        public int UnselectAll()
        {
            int n = 0;
            foreach (var o in objects.Where(o => o.IsSelected(false) > 0)) n += o.Select(false);
            return n;
        }
    }

    /// <summary>Starts with the layer "Default" at index 0.</summary>
    public class LayerTable
    {
        readonly List<Layer> layers = new List<Layer> { new Layer { Name = "Default", Color = Color.Black } };
        public int Count => layers.Count;
        public Layer this[int index] => layers[index];

        /// <summary>Index of the new layer; -1 when the name is empty or already used.</summary>
        public int Add(string layerName, Color layerColor)
        {
            if (string.IsNullOrWhiteSpace(layerName) || FindByFullPath(layerName, -1) >= 0) return -1;
            layers.Add(new Layer { Name = layerName, Color = layerColor, Index = layers.Count });
            return layers.Count - 1;
        }

        public int FindByFullPath(string layerPath, int notFoundReturnValue)
        {
            int i = layers.FindIndex(l => string.Equals(l.Name, layerPath, StringComparison.OrdinalIgnoreCase));
            return i < 0 ? notFoundReturnValue : i;
        }
    }

    /// <summary>Starts with "Continuous" at index 0 and "Dashed" at 1, found by name without case.</summary>
    public class LinetypeTable
    {
        /// <summary>
        /// The table holds only these two fixed names, while Rhino's linetype table lists the
        /// linetypes actually defined in the document.
        /// </summary>
        readonly List<string> names = new List<string> { "Continuous", "Dashed" };
        public int Find(string name) => names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
    }

    public class GroupTable
    {
        readonly ObjectTable objects;
        readonly List<Group> groups = new List<Group>();
        internal GroupTable(ObjectTable objects) { this.objects = objects; }
        public int Count => groups.Count;
        public Group this[int index] => groups[index];

        public int Add(string groupName)
        {
            // Any name is accepted here, including one already used by another group, while
            // Rhino's GroupTable.Add returns -1 when a group with that name already exists.
            groups.Add(new Group(groupName, groups.Count));
            return groups.Count - 1;
        }

        /// <summary>False when the group does not exist or an id is not in the document.</summary>
        public bool AddToGroup(int groupIndex, IEnumerable<Guid> objectIds)
        {
            if (groupIndex < 0 || groupIndex >= groups.Count) return false;
            bool ok = true;
            foreach (var id in objectIds)
            {
                var o = objects.FindId(id);
                if (o == null) ok = false;
                else if (!o.GroupIndices.Contains(groupIndex)) o.GroupIndices.Add(groupIndex);
            }
            return ok;
        }

        public RhinoObject[] GroupMembers(int groupIndex) => objects.Where(o => o.GroupIndices.Contains(groupIndex)).ToArray();
    }

    /// <summary>Block definitions, found by name without case.</summary>
    public class InstanceDefinitionTable
    {
        readonly ObjectTable objects;
        readonly List<InstanceDefinition> definitions = new List<InstanceDefinition>();
        internal InstanceDefinitionTable(ObjectTable objects) { this.objects = objects; objects.Definitions = this; }
        public int Count => definitions.Count;
        public InstanceDefinition this[int index] => definitions[index];
        internal InstanceDefinition Get(int index) => index >= 0 && index < definitions.Count ? definitions[index] : null;

        public InstanceDefinition Find(string instanceDefinitionName) =>
            definitions.Find(d => string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase));

        /// <summary>Index of the new definition, its geometry moved so the base point is the origin; -1 when the name is empty or used.</summary>
        public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
        {
            if (string.IsNullOrWhiteSpace(name) || Find(name) != null || geometry == null) return -1;
            var d = new InstanceDefinition(name, definitions.Count);
            d.SetGeometry(geometry, attributes, Transform.Translation(Point3d.Origin - basePoint));
            definitions.Add(d);
            return d.Index;
        }

        /// <summary>Replaces the definition's objects; the geometry is taken as given, relative to the base point.</summary>
        public bool ModifyGeometry(int idefIndex, IEnumerable<GeometryBase> newGeometry, IEnumerable<ObjectAttributes> newAttributes)
        {
            var d = Get(idefIndex);
            if (d == null || newGeometry == null) return false;
            d.SetGeometry(newGeometry, newAttributes, Transform.Identity);
            return true;
        }
    }

    public class ViewTable
    {
        /// <summary>
        /// Does nothing in this stub, while Rhino redraws every view of the document.
        /// </summary>
        public void Redraw() { }
    }
}
