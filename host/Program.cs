// Example host: plays the host CAD program's part, loading the plug-in and calling its methods.
using System;

namespace Host
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Type subassemblyType = System.Reflection.Assembly.LoadFrom(args[0]).GetType("Subassembly.Noppenbord_Halle_V2021", true);
            object subassembly = Activator.CreateInstance(subassemblyType);
            foreach (string methodName in new[] { "GetLogicalNames", "GetInputParameters", "GetOutputParameters", "Draw" })
            {
                subassemblyType.GetMethod(methodName).Invoke(subassembly, null);
            }
        }
    }
}
