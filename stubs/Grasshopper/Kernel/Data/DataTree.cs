// Part of the stand-in for the Grasshopper SDK: the tree of plain values that components build.
using System.Collections;
using System.Collections.Generic;
using Grasshopper.Kernel.Data;

namespace Grasshopper
{
    public class DataTree<T> : IGH_DataTree
    {
        private readonly List<GH_Path> _paths = new List<GH_Path>();
        private readonly Dictionary<GH_Path, List<T>> _branches = new Dictionary<GH_Path, List<T>>();

        /// <summary>
        /// Here paths keep the order they were first added in, while Grasshopper keeps a tree's
        /// paths sorted.
        /// </summary>
        public IList<GH_Path> Paths => _paths.AsReadOnly();
        public int BranchCount => _paths.Count;

        public void Add(T data, GH_Path path)
        {
            if (!_branches.TryGetValue(path, out var branch))
            {
                branch = new List<T>();
                _branches[path] = branch;
                _paths.Add(path);
            }
            branch.Add(data);
        }

        public List<T> Branch(int index) => _branches[_paths[index]];
        public IList get_Branch(GH_Path path) => _branches.TryGetValue(path, out var b) ? b : null;
    }
}
