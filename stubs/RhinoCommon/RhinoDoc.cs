// Part of the stand-in for Rhino's RhinoCommon: the document and the application's command line.
using Rhino.DocObjects.Tables;

namespace Rhino
{
    /// <summary>A document that keeps what is added to its tables; nothing is drawn or saved.</summary>
    public class RhinoDoc
    {
        RhinoDoc()
        {
            Objects = new ObjectTable();
            Groups = new GroupTable(Objects);
            InstanceDefinitions = new InstanceDefinitionTable(Objects);
        }

        public static RhinoDoc ActiveDoc { get; set; }
        public static RhinoDoc CreateHeadless(string file3dmTemplatePath) => new RhinoDoc();

        public double ModelAbsoluteTolerance { get; set; } = 0.01;
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public ObjectTable Objects { get; }
        public LayerTable Layers { get; } = new LayerTable();
        public LinetypeTable Linetypes { get; } = new LinetypeTable();
        public GroupTable Groups { get; }
        public InstanceDefinitionTable InstanceDefinitions { get; }
        public ViewTable Views { get; } = new ViewTable();
    }

    /// <summary>Rhino's own commands are not rebuilt: a script is only recorded in the command history.</summary>
    public static class RhinoApp
    {
        public static string CommandHistoryWindowText { get; private set; } = "";

        public static bool RunScript(string script, bool echo)
        {
            CommandHistoryWindowText += script + "\n";
            return true;
        }
    }
}
