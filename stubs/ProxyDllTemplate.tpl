// Stand-in for the host CAD program's proxy template: each call prints what the proxy was generated from.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        private const string GeneratedFrom = " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%";

        public void Draw() { Console.WriteLine("Draw" + GeneratedFrom); }
        public void GetLogicalNames() { Console.WriteLine("GetLogicalNames" + GeneratedFrom); }
        public void GetInputParameters() { Console.WriteLine("GetInputParameters" + GeneratedFrom); }
        public void GetOutputParameters() { Console.WriteLine("GetOutputParameters" + GeneratedFrom); }
    }
}
