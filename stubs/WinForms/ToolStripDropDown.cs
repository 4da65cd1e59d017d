// Stand-in for Windows Forms on Linux: the menu type that the components' menu override names.
namespace System.Windows.Forms
{
    public class ToolStripDropDown
    {
    }
}
