/*
 * Returns the items of the input list whose zero-based index has the chosen parity, in their
 * original order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Grasshopper.Kernel;

namespace BelbeVan.GH
{
    /// <summary>
    /// Component BelbeVan - PickEvenOdd
    /// - Lấy phần tử chẵn/lẻ theo index (0-based)
    /// - Check Odd?:
    ///     True  → lấy index lẻ (1,3,5...)
    ///     False → lấy index chẵn (0,2,4...)
    /// </summary>
    public class PickEvenOdd : Helps.LicensedGHComponent
    {
        public PickEvenOdd()
            : base(
                "PickEvenOdd",
                "EvenOdd",
                "Lấy phần tử chẵn hoặc lẻ theo index trong list.",
                "BelbeVan", "Utils")
        { }

        public override Guid ComponentGuid =>
            new Guid("9F8FD3C3-81C2-4E70-A49F-55A1E87A81B3");

        protected override System.Drawing.Bitmap Icon =>
            Helps.Helpers.BitmapFromResource("EvenOdd");

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager p)
        {
            p.AddGenericParameter("List", "L", "Danh sách đầu vào.", GH_ParamAccess.list);
            p.AddBooleanParameter("Odd?", "O", "True = lấy phần tử index lẻ. False = index chẵn.",
                                  GH_ParamAccess.item, false);
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager p)
        {
            p.AddGenericParameter("Result", "R", "Danh sách đã lọc.", GH_ParamAccess.list);
        }

        protected override void SolveLicensedInstance(IGH_DataAccess da)
        {
            var data = new List<object>();
            bool odd = false;

            if (!da.GetDataList(0, data)) return;
            // If no value is read, odd stays false and the even indices are kept.
            da.GetData(1, ref odd);

            var result = new List<object>();

            for (int i = 0; i < data.Count; i++)
            {
                // i is never negative, so i % 2 is 0 or 1 and this test is exact.
                bool isOddIndex = (i % 2 != 0);

                // At most one of the two conditions holds for a given i, so each item is added at
                // most once. Example: for [a,b,c,d,e], odd = true gives [b,d] and odd = false
                // gives [a,c,e]; a one-item list with odd = true gives an empty result.
                if (odd && isOddIndex) result.Add(data[i]);
                if (!odd && !isOddIndex) result.Add(data[i]);
            }

            da.SetDataList(0, result);
        }
    }
}
