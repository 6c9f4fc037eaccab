// Plays the host program's part: loads the plug-in class by name and calls it, as the host does.
using System;
using System.Reflection;

namespace Host
{
    class Program
    {
        static void Main()
        {
            Type type = Assembly.Load("CH_DE_Fahrbahn_V2020").GetType("Subassembly.CH_DE_Fahrbahn_V2020", true);
            object subassembly = Activator.CreateInstance(type);
            foreach (string method in new string[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
                type.GetMethod(method).Invoke(subassembly, null);
        }
    }
}
