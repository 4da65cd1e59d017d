using System;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Grasshopper.Kernel.Data;

namespace BelbeVan.GH
{
    /// <summary>
    /// Component Grasshopper PRO - DataSwitch:
    /// Chọn giữa 2 cây dữ liệu (A và B) dựa theo giá trị Boolean (Switch).
    /// Giữ nguyên toàn bộ cấu trúc DataTree của đầu vào.
    /// </summary>
    public class DataSwitch : Helps.LicensedGHComponent
    {
        public DataSwitch()
            : base("DataSwitch",
                   "Switch",
                   "Chọn giữa 2 Data dựa theo giá trị Boolean",
                   "BelbeVan",
                   "Logic")
        {
        }

        /// <summary>
        /// Đăng ký đầu vào.
        /// </summary>
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "A", "A", "DataTree đầu vào 1", GH_ParamAccess.tree);

            pManager.AddGenericParameter(
                "B", "B", "DataTree đầu vào 2", GH_ParamAccess.tree);

            pManager.AddBooleanParameter(
                "Switch", "S", "True → chọn A, False → chọn B", GH_ParamAccess.item, true);
        }

        /// <summary>
        /// Đăng ký đầu ra.
        /// </summary>
        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddGenericParameter(
                "Result", "R", "Kết quả DataTree đã chọn", GH_ParamAccess.tree);
        }

        /// <summary>
        /// Thực thi logic.
        /// </summary>
        protected override void SolveLicensedInstance(IGH_DataAccess DA)
        {
            // Returns early when activation fails, before any input is read.
            if (!EnsureActivatedOrError()) return;
            GH_Structure<IGH_Goo> treeA, treeB;
            bool flag = true;

            if (!DA.GetDataTree(0, out treeA)) return;
            if (!DA.GetDataTree(1, out treeB)) return;
            // The return value is ignored, so an unreadable Switch keeps the default true and
            // selects A.
            DA.GetData(2, ref flag);

            // The chosen tree is passed through as is, keeping its paths and branch structure.
            GH_Structure<IGH_Goo> result = flag ? treeA : treeB;
            DA.SetDataTree(0, result);
        }

        protected override System.Drawing.Bitmap Icon =>
               Helps.Helpers.BitmapFromResource("directoutput");


        public override Guid ComponentGuid =>
            new Guid("AD07E590-1A15-41B5-852D-9B206E3B6A2E");
    }
}
