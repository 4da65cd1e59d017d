// The example host: does Grasshopper's part and no more. It loads the plug-in assembly, creates
// its components and lists them, or solves one component with the inputs given on the command line.
//   dotnet run --project examples/GrasshopperHost                       list the components
//   dotnet run --project examples/GrasshopperHost -- PickEvenOdd L=a,b,c O=true
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Data;
using Rhino;

// The plug-in assembly is expected beside the host's own executable, and LoadFrom throws if it is
// missing.
var pluginPath = Path.Combine(AppContext.BaseDirectory, "BelbeVan.dll");
// Only public, non-abstract GH_Component types are kept, and each is built with its parameterless
// constructor. Sorting fixes the listing order and decides which component wins the name lookup
// below.
var components = LoadableTypes(Assembly.LoadFrom(pluginPath))
    .Where(t => t.IsPublic && !t.IsAbstract && typeof(GH_Component).IsAssignableFrom(t))
    .Select(t => (GH_Component)Activator.CreateInstance(t))
    .OrderBy(c => c.Category).ThenBy(c => c.SubCategory).ThenBy(c => c.Name)
    .ToList();

// With no arguments, each component is printed with its inputs, then the count, and the host exits
// with 0.
if (args.Length == 0)
{
    foreach (var c in components)
    {
        var hidden = c.Exposure == GH_Exposure.hidden ? " [hidden]" : string.Empty;
        Console.WriteLine($"{c.Name} ({c.NickName}) - {c.Category}/{c.SubCategory}{hidden}");
        foreach (var p in c.Params.Input)
            Console.WriteLine($"    in:  {p.Name} ({p.NickName}, {p.Access}{(p.Optional ? ", optional" : "")})");
    }
    Console.WriteLine($"{components.Count} components");
    return 0;
}

// The first argument is compared with each component's Name or NickName, ignoring case, and the
// first match in sorted order is taken.
var component = components.FirstOrDefault(c =>
    string.Equals(c.Name, args[0], StringComparison.OrdinalIgnoreCase) ||
    string.Equals(c.NickName, args[0], StringComparison.OrdinalIgnoreCase));
if (component == null)
{
    Console.Error.WriteLine($"No component named '{args[0]}'.");
    return 1;
}

// An active headless document is set before solving, so component code that reads
// RhinoDoc.ActiveDoc, such as its model tolerance, finds one.
RhinoDoc.ActiveDoc = RhinoDoc.CreateHeadless(null);
foreach (var arg in args.Skip(1))
{
    int eq = arg.IndexOf('=');
    // For "L=a,b,c", eq is 1, key is "L" and the text is "a,b,c". An argument without '=' is
    // rejected below, even when it names an input.
    var key = eq > 0 ? arg[..eq] : arg;
    var input = component.Params.Input.FirstOrDefault(p =>
        string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase) ||
        string.Equals(p.NickName, key, StringComparison.OrdinalIgnoreCase));
    if (input == null || eq < 0)
    {
        Console.Error.WriteLine($"Unknown input '{arg}'.");
        return 1;
    }
    var text = arg[(eq + 1)..];
    // Item inputs take the whole text, commas included. List and tree inputs get one value per
    // comma-separated piece, all in branch {0}.
    var values = input.Access == GH_ParamAccess.item ? new[] { text } : text.Split(',');
    input.AddVolatileDataList(new GH_Path(0), values.Select(ParseValue).ToList());
}

component.ComputeData();
foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
    foreach (var message in component.RuntimeMessages(level))
        Console.WriteLine($"{level}: {message}");
foreach (var output in component.Params.Output)
{
    var data = output.VolatileData;
    Console.WriteLine($"{output.Name} ({output.NickName}): {data.DataCount} item(s)");
    foreach (var path in data.Paths)
        foreach (var item in data.get_Branch(path))
            Console.WriteLine($"    {path} {item}");
}
return 0;

// The plug-in's windows need Windows Forms, which does not run here: their types are left out.
static Type[] LoadableTypes(Assembly assembly)
{
    // When some types fail to load, the ones that did load are kept and the null slots are
    // dropped.
    try { return assembly.GetTypes(); }
    catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
}

static object ParseValue(string text)
{
    // A number is tried first, with the invariant culture, so "1.5" reads the same on any locale.
    // Then true or false is tried, and anything else stays text.
    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number)) return number;
    if (bool.TryParse(text, out var flag)) return flag;
    return text;
}
