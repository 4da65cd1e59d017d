// Part of the stand-in for the Grasshopper SDK and the host's part: components, their parameters,
// and one solve over the whole input data.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel
{
    public enum GH_RuntimeMessageLevel { Remark, Warning, Error }

    public enum GH_Exposure { hidden, primary, secondary, tertiary }

    public interface IGH_Component
    {
        string Name { get; }
        string NickName { get; }
    }

    public interface IGH_PreviewArgs
    {
        DisplayPipeline Display { get; }
    }

    public class GH_PreviewArgs : IGH_PreviewArgs
    {
        public GH_PreviewArgs(DisplayPipeline display) { Display = display; }
        public DisplayPipeline Display { get; }
    }

    public interface IGH_DataAccess
    {
        bool GetData<T>(int index, ref T destination);
        bool GetDataList<T>(int index, List<T> list);
        bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo;
        bool SetData(int index, object data);
        bool SetDataList(int index, IEnumerable data);
        bool SetDataTree(int index, IGH_DataTree tree);
    }

    public class GH_ComponentParamServer
    {
        public List<IGH_Param> Input { get; } = new List<IGH_Param>();
        public List<IGH_Param> Output { get; } = new List<IGH_Param>();
    }

    public abstract class GH_Component : IGH_Component
    {
        private readonly List<(GH_RuntimeMessageLevel Level, string Text)> _messages = new List<(GH_RuntimeMessageLevel, string)>();
        protected GH_ComponentAttributes m_attributes;

        protected GH_Component(string name, string nickname, string description, string category, string subCategory)
        {
            Name = name; NickName = nickname; Description = description; Category = category; SubCategory = subCategory;
            RegisterInputParams(new GH_InputParamManager(Params.Input));
            RegisterOutputParams(new GH_OutputParamManager(Params.Output));
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public string Category { get; }
        public string SubCategory { get; }
        public string Message { get; set; } = string.Empty;
        public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
        public abstract Guid ComponentGuid { get; }
        public virtual GH_Exposure Exposure => GH_Exposure.primary;
        protected virtual Bitmap Icon => null;

        public GH_ComponentAttributes Attributes
        {
            get { if (m_attributes == null) CreateAttributes(); return m_attributes; }
        }

        public virtual void CreateAttributes() => m_attributes = new GH_ComponentAttributes(this);

        protected abstract void RegisterInputParams(GH_InputParamManager pManager);
        protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);
        protected abstract void SolveInstance(IGH_DataAccess DA);
        protected virtual void BeforeSolveInstance() { }
        protected virtual void AfterSolveInstance() { }
        public virtual void DrawViewportWires(IGH_PreviewArgs args) { }

        public static double DocumentTolerance() => Rhino.RhinoDoc.ActiveDoc?.ModelAbsoluteTolerance ?? 0.01;

        public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => _messages.Add((level, text));

        public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) =>
            _messages.Where(m => m.Level == level).Select(m => m.Text).ToList();

        /// <summary>Solves the component once over all of its input data, as the host does.</summary>
        public void ComputeData()
        {
            _messages.Clear();
            foreach (var p in Params.Output) p.ClearData();
            BeforeSolveInstance();
            // SolveInstance runs once here, over all of the input data. Grasshopper instead
            // collects the input data and then calls it once per iteration, matching items and
            // branches across the inputs.
            try { SolveInstance(new GH_DataAccess(this)); }
            catch (Exception ex) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception: " + ex.Message); }
            AfterSolveInstance();
        }

        public bool AppendMenuItems(ToolStripDropDown menu)
        {
            // In this stub only the hook for extra items is called. Grasshopper's AppendMenuItems
            // first builds the standard component items, such as Preview, Enabled and Bake.
            AppendAdditionalComponentMenuItems(menu);
            return true;
        }

        protected virtual void AppendAdditionalComponentMenuItems(ToolStripDropDown menu) { }

        public abstract class GH_ParamManager
        {
            private readonly List<IGH_Param> _params;
            internal GH_ParamManager(List<IGH_Param> list) { _params = list; }
            public int ParamCount => _params.Count;
            public IGH_Param this[int index] => _params[index];

            protected int Add<T>(string name, string nickname, string description, GH_ParamAccess access, object defaultValue = null) where T : class, IGH_Goo
            {
                IGH_Param p = typeof(T) == typeof(IGH_Goo) ? new Param_GenericObject(name, nickname, description, access)
                    : typeof(T) == typeof(IGH_GeometricGoo) ? new Param_Geometry(name, nickname, description, access)
                    : new GH_Param<T>(name, nickname, description, access, defaultValue);
                _params.Add(p);
                return _params.Count - 1;
            }
        }

        public class GH_InputParamManager : GH_ParamManager
        {
            internal GH_InputParamManager(List<IGH_Param> list) : base(list) { }
            public int AddGenericParameter(string n, string nn, string d, GH_ParamAccess a) => Add<IGH_Goo>(n, nn, d, a);
            public int AddGeometryParameter(string n, string nn, string d, GH_ParamAccess a) => Add<IGH_GeometricGoo>(n, nn, d, a);
            public int AddBooleanParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Boolean>(n, nn, d, a);
            public int AddBooleanParameter(string n, string nn, string d, GH_ParamAccess a, bool def) => Add<GH_Boolean>(n, nn, d, a, def);
            public int AddNumberParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Number>(n, nn, d, a);
            public int AddNumberParameter(string n, string nn, string d, GH_ParamAccess a, double def) => Add<GH_Number>(n, nn, d, a, def);
            public int AddIntegerParameter(string n, string nn, string d, GH_ParamAccess a, int def) => Add<GH_Integer>(n, nn, d, a, def);
            public int AddTextParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_String>(n, nn, d, a);
            public int AddTextParameter(string n, string nn, string d, GH_ParamAccess a, string def) => Add<GH_String>(n, nn, d, a, def);
            public int AddColourParameter(string n, string nn, string d, GH_ParamAccess a, Color def) => Add<GH_Colour>(n, nn, d, a, def);
            public int AddPointParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Point>(n, nn, d, a);
            public int AddLineParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Line>(n, nn, d, a);
            public int AddCurveParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Curve>(n, nn, d, a);
            public int AddRectangleParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Rectangle>(n, nn, d, a);
            public int AddBrepParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Brep>(n, nn, d, a);
        }

        public class GH_OutputParamManager : GH_ParamManager
        {
            internal GH_OutputParamManager(List<IGH_Param> list) : base(list) { }
            public int AddGenericParameter(string n, string nn, string d, GH_ParamAccess a) => Add<IGH_Goo>(n, nn, d, a);
            public int AddGeometryParameter(string n, string nn, string d, GH_ParamAccess a = GH_ParamAccess.item) => Add<IGH_GeometricGoo>(n, nn, d, a);
            public int AddTextParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_String>(n, nn, d, a);
            public int AddNumberParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Number>(n, nn, d, a);
            public int AddPointParameter(string n, string nn, string d, GH_ParamAccess a = GH_ParamAccess.item) => Add<GH_Point>(n, nn, d, a);
            public int AddVectorParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Vector>(n, nn, d, a);
            public int AddPlaneParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Plane>(n, nn, d, a);
            public int AddLineParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Line>(n, nn, d, a);
            public int AddArcParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Arc>(n, nn, d, a);
            public int AddCircleParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Circle>(n, nn, d, a);
            public int AddCurveParameter(string n, string nn, string d, GH_ParamAccess a = GH_ParamAccess.item) => Add<GH_Curve>(n, nn, d, a);
            public int AddSurfaceParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Surface>(n, nn, d, a);
            public int AddBrepParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Brep>(n, nn, d, a);
            public int AddMeshParameter(string n, string nn, string d, GH_ParamAccess a) => Add<GH_Mesh>(n, nn, d, a);
        }

        /// <summary>Reads the inputs and writes the outputs of one solve.</summary>
        private sealed class GH_DataAccess : IGH_DataAccess
        {
            private readonly GH_Component _owner;
            public GH_DataAccess(GH_Component owner) { _owner = owner; }

            private IEnumerable<IGH_Goo> Items(int index) => _owner.Params.Input[index].VolatileData.AllData(false);

            public bool GetData<T>(int index, ref T destination)
            {
                // This takes the first item of the whole input, not the item of the current
                // iteration as Grasshopper does.
                var first = Items(index).FirstOrDefault();
                if (first == null || !GH_Convert.TryConvert(first, out T value)) return false;
                destination = value;
                return true;
            }

            public bool GetDataList<T>(int index, List<T> list)
            {
                bool any = false;
                foreach (var goo in Items(index))
                {
                    any = true;
                    if (GH_Convert.TryConvert(goo, out T value)) list.Add(value);
                    else if (!typeof(T).IsValueType) list.Add(default);
                }
                return any;
            }

            public bool GetDataTree<T>(int index, out GH_Structure<T> tree) where T : IGH_Goo
            {
                tree = new GH_Structure<T>();
                var data = _owner.Params.Input[index].VolatileData;
                foreach (var path in data.Paths)
                {
                    var branch = tree.EnsurePath(path);
                    foreach (var item in data.get_Branch(path))
                        branch.Add(GH_Convert.TryConvert(item, out T goo) ? goo : default);
                }
                return data.DataCount > 0;
            }

            public bool SetData(int index, object data)
            {
                var p = _owner.Params.Output[index];
                p.ClearData();
                // Output always goes to path {0} here, while Grasshopper puts it on the path of
                // the current iteration.
                p.AddVolatileData(new GH_Path(0), 0, data);
                return true;
            }

            public bool SetDataList(int index, IEnumerable data)
            {
                var p = _owner.Params.Output[index];
                p.ClearData();
                if (data != null) p.AddVolatileDataList(new GH_Path(0), data);
                return true;
            }

            public bool SetDataTree(int index, IGH_DataTree tree)
            {
                var p = _owner.Params.Output[index];
                p.ClearData();
                foreach (var path in tree.Paths) p.AddVolatileDataList(path, tree.get_Branch(path));
                return true;
            }
        }
    }
}
