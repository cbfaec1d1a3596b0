// Stand-in for Autodesk Civil 3D, the host that loads the subassembly: it loads the given DLL,
// creates the subassembly class and calls the named methods in order. It does no corridor work.
namespace Civil3D
{
    using System;
    using System.Reflection;

    class Program
    {
        static void Main(string[] args)
        {
            Assembly subassemblyAssembly = Assembly.LoadFrom(args[0]);
            Type type = subassemblyAssembly.GetType("Subassembly.RStO12_Tafel_2_Zeile_1_1_V2020_1", true);
            object subassembly = Activator.CreateInstance(type);
            for (int i = 1; i < args.Length; i++)
            {
                type.GetMethod(args[i]).Invoke(subassembly, null);
            }
        }
    }
}
