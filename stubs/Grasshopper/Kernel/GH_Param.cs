// Part of the stand-in for the Grasshopper SDK: component parameters holding their data as goo trees.
using System;
using System.Collections;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel
{
    public enum GH_ParamAccess { item, list, tree }

    public interface IGH_Param
    {
        string Name { get; }
        string NickName { get; }
        string Description { get; }
        GH_ParamAccess Access { get; }
        bool Optional { get; set; }
        IGH_Structure VolatileData { get; }
        void AddVolatileData(GH_Path path, int index, object data);
        void AddVolatileDataList(GH_Path path, IEnumerable list);
        void ClearData();
    }

    /// <summary>A parameter of goo type T; raw values are wrapped and converted to T as they come in.</summary>
    public class GH_Param<T> : IGH_Param where T : class, IGH_Goo
    {
        private readonly GH_Structure<T> _data = new GH_Structure<T>();

        public GH_Param(string name, string nickname, string description, GH_ParamAccess access, object defaultValue)
        {
            Name = name; NickName = nickname; Description = description; Access = access;
            if (defaultValue != null) Default = Wrap(defaultValue);
        }

        public string Name { get; }
        public string NickName { get; }
        public string Description { get; }
        public GH_ParamAccess Access { get; }
        public bool Optional { get; set; }
        /// <summary>Used in place of the data while the parameter has none.</summary>
        public T Default { get; }

        public IGH_Structure VolatileData
        {
            get
            {
                if (_data.DataCount > 0 || Default == null) return _data;
                var fallback = new GH_Structure<T>();
                fallback.Append(Default, new GH_Path(0));
                return fallback;
            }
        }

        /// <summary>A value that cannot be converted to T is kept as a null item, as Grasshopper does.</summary>
        private static T Wrap(object data) => GH_Convert.TryConvert(data, out T goo) ? goo : null;

        public void AddVolatileData(GH_Path path, int index, object data) => _data.Insert(Wrap(data), path, index);

        public void AddVolatileDataList(GH_Path path, IEnumerable list)
        {
            foreach (var item in list) _data.Append(Wrap(item), path);
        }

        public void ClearData() => _data.Clear();
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_GenericObject : GH_Param<IGH_Goo>
    {
        public Param_GenericObject(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, access, null) { }
    }

    public class Param_Geometry : GH_Param<IGH_GeometricGoo>
    {
        public Param_Geometry(string name, string nickname, string description, GH_ParamAccess access)
            : base(name, nickname, description, access, null) { }
    }
}
