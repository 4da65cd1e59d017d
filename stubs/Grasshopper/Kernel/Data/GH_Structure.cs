// Part of the stand-in for the Grasshopper SDK: data paths and trees.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public sealed class GH_Path : IEquatable<GH_Path>
    {
        public GH_Path(params int[] indices) { Indices = indices ?? new int[0]; }
        public int[] Indices { get; }
        public bool Equals(GH_Path other) => other != null && Indices.SequenceEqual(other.Indices);
        public override bool Equals(object obj) => Equals(obj as GH_Path);
        public override int GetHashCode() => Indices.Aggregate(17, (h, i) => h * 31 + i);
        public override string ToString() => "{" + string.Join(";", Indices) + "}";
    }

    /// <summary>A tree of any items, read by the host when an output is set from it.</summary>
    public interface IGH_DataTree
    {
        IList<GH_Path> Paths { get; }
        IList get_Branch(GH_Path path);
    }

    public interface IGH_Structure : IGH_DataTree
    {
        int PathCount { get; }
        int DataCount { get; }
        IEnumerable<IGH_Goo> AllData(bool skipNulls);
    }

    public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
    {
        private readonly List<GH_Path> _paths = new List<GH_Path>();
        private readonly Dictionary<GH_Path, List<T>> _branches = new Dictionary<GH_Path, List<T>>();

        /// <summary>
        /// In this stub, paths come back in the order they were first added, while Grasshopper's
        /// GH_Structure keeps them sorted.
        /// </summary>
        public IList<GH_Path> Paths => _paths.AsReadOnly();
        public int PathCount => _paths.Count;
        public int DataCount => _branches.Values.Sum(b => b.Count);

        public List<T> EnsurePath(GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch))
            {
                branch = new List<T>();
                _branches[path] = branch;
                _paths.Add(path);
            }
            return branch;
        }

        public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);

        public void Insert(T data, GH_Path path, int index)
        {
            var branch = EnsurePath(path);
            branch.Insert(Math.Min(Math.Max(index, 0), branch.Count), data);
        }

        public IList get_Branch(GH_Path path) => _branches.TryGetValue(path, out var b) ? b : null;

        public IEnumerable<IGH_Goo> AllData(bool skipNulls) =>
            _paths.SelectMany(p => _branches[p]).Where(g => !skipNulls || g != null).Cast<IGH_Goo>();

        public void Clear() { _paths.Clear(); _branches.Clear(); }
    }
}
