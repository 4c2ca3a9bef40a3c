// Does the host CAD program's part: loads the subassembly from this program's folder, creates it
// by reflection and makes the host's four calls.
using System;
using System.IO;
using System.Reflection;

class Host
{
    static void Main()
    {
        Assembly asm = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Subassembly.dll"));
        object subassembly = Activator.CreateInstance(asm.GetType("Subassembly.UpstandKerbTypeB_D11", true));
        foreach (string call in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            subassembly.GetType().GetMethod(call).Invoke(subassembly, null);
    }
}
