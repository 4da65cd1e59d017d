/*
 * Provides a base class for Grasshopper components that only compute while the license is valid.
 * The sealed SolveInstance checks the license on every solve and passes the data access to
 * SolveLicensedInstance only when the check succeeds. The component's context menu also gets the
 * license menu items after the standard ones.
 */
using System.Windows.Forms;
using Grasshopper.Kernel;

namespace BelbeVan.Helps
{
    /// <summary>
    /// Component có kiểm tra bản quyền: chỉ giải khi bản quyền hợp lệ, và thêm menu bản quyền vào menu component.
    /// </summary>
    public abstract class LicensedGHComponent : GH_Component
    {
        protected LicensedGHComponent(string name, string nickname, string description, string category, string subcategory)
            : base(name, nickname, description, category, subcategory)
        {
        }

        /// <summary>
        /// This method is sealed so that a subclass cannot skip the license check; subclasses put
        /// their work in SolveLicensedInstance instead.
        /// </summary>
        protected sealed override void SolveInstance(IGH_DataAccess da)
        {
            if (EnsureActivatedOrError())
                SolveLicensedInstance(da);
        }

        protected abstract void SolveLicensedInstance(IGH_DataAccess da);

        protected bool EnsureActivatedOrError()
        {
            var license = LicenseCenter.Instance;
            // IsValid is read only after both Validate and BeginRefresh have run, so it shows
            // whatever state those calls left in the shared LicenseCenter instance.
            license.Validate();
            license.BeginRefresh();
            if (license.IsValid)
                return true;

            // On failure the solve stops here, with no outputs set and the license reason shown as
            // an error.
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, license.Reason);
            return false;
        }

        protected override void AppendAdditionalComponentMenuItems(ToolStripDropDown menu)
        {
            base.AppendAdditionalComponentMenuItems(menu);
            LicenseCenter.Instance.AppendMenuItems(menu);
        }
    }
}
