/*
 * A Grasshopper component shell with a placeholder name and category, no parameters and an empty
 * solve step; its hidden exposure keeps it off the component tabs.
 */
using System;
using System.Drawing;
using Grasshopper.Kernel;
using Rhino.Geometry;

namespace BelbeVan.GH
{
    public class GrasshopperComponentTemplete : GH_Component
    {
        public GrasshopperComponentTemplete()
          : base("GrasshopperComponentTemplete", "Nickname",
            "Description",
            "Category", "Subcategory")
        {
        }

        protected override void RegisterInputParams(GH_Component.GH_InputParamManager pManager)
        {

        }

        /// <summary>
        /// Registers all the output parameters for this component.
        /// </summary>
        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {

        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {

        }

        protected override System.Drawing.Bitmap Icon =>
            null;

        public override Guid ComponentGuid =>
            new Guid("47F1C707-0DC9-41BF-B706-8FFF6408F3CF");

        public override GH_Exposure Exposure => GH_Exposure.hidden;
    }
}
