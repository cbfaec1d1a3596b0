// Stand-in for Civil 3D's ProxyDllTemplate.tpl: each call only prints which call arrived, with the placeholders filled.
namespace Autodesk.SubassemblyComposer.CivilRuntime
{
    using System;

    public class %SubassemblyClassName_Proxy%
    {
        public void Draw()
        {
            Say("Draw");
        }

        public void GetLogicalNames()
        {
            Say("GetLogicalNames");
        }

        public void GetInputParameters()
        {
            Say("GetInputParameters");
        }

        public void GetOutputParameters()
        {
            Say("GetOutputParameters");
        }

        private static void Say(string method)
        {
            Console.WriteLine(method + " %SubassemblyClassName_Proxy% %XamlFileName_Proxy%.xaml %Version_Proxy%");
        }
    }
}
