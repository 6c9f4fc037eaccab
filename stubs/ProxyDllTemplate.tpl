// Stand-in for the host program's proxy template: each method only writes its name and the three filled-in values.
using System;

namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    public class %SubassemblyClassName_Proxy%
    {
        static void Write(string method)
        {
            Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy% %Version_Proxy%");
        }
        public void Draw()
        {
            Write("Draw");
        }
        public void GetLogicalNames()
        {
            Write("GetLogicalNames");
        }
        public void GetInputParameters()
        {
            Write("GetInputParameters");
        }
        public void GetOutputParameters()
        {
            Write("GetOutputParameters");
        }
    }
}
