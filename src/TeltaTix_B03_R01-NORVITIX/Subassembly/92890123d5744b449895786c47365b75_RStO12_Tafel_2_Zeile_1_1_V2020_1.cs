/*
 * Builds, loads and forwards calls to a companion proxy assembly that is compiled at run time from
 * a C# template. The static constructor decides whether the proxy DLL must be rebuilt, compiles it
 * with CodeDom when needed, and then loads it by reflection. The loaded type's one instance and
 * its four MethodInfo handles are cached in static fields. The public instance methods only invoke
 * those cached handles, so every object of this class forwards to that same proxy instance.
 */
namespace Subassembly
{
    using System;
    using System.Reflection;
    using System.IO;
    using System.CodeDom.Compiler;
    using Microsoft.CSharp;
    using System.Windows.Forms;
    /// <summary>
    /// Remarks: The class is for proxy generation purpose. 
    /// 此模块是用于生成真实调用 Draw 方法 .net 程序集的代理类的 \n
    /// 此代理类会在加载期间动态生成 .net CodeDom 程序集，生成真实的调用 Draw 方法的程序集代码。这样做的目的是为了解决 V8.4 版本使用远程方式 \n
    /// 调用代理类 Draw 方法时候，找不到相关的依赖程序集的问题 \n
    /// </summary> 
    class RStO12_Tafel_2_Zeile_1_1_V2020_1
    {     
        /// <summary>
        /// Shared by all instances and set once, only when InitializeMethods succeeds; otherwise
        /// these fields stay null.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;
        /// <summary>
        /// Runs once, before the first use of the class, so the build and load below complete
        /// before any forwarding method can run.
        /// </summary>
        static RStO12_Tafel_2_Zeile_1_1_V2020_1()
        {
            // The DLL path is taken from this assembly's folder, but the template path comes from
            // the host executable's folder, and the two folders can differ.
            string curAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string subassemblyDLL = Path.Combine(curAssemblyPath, "92890123d5744b449895786c47365b75_Proxy.dll");
            
            string currentFolder = Path.GetDirectoryName(Application.ExecutablePath);
            string cSharpTemplate = Path.Combine(currentFolder, "ProxyDllTemplate.tpl");

            bool needRecreate = false;

            // Rebuild when the DLL is absent or older than the template; a DLL written at 09:00
            // with a template saved at 10:00 is rebuilt.
            if(!File.Exists(subassemblyDLL))
                needRecreate = true;
            else
            {
                // If the template is missing but a DLL exists, the existing DLL is kept as is.
                if (File.Exists(cSharpTemplate))
                {
                    DateTime dllTime = File.GetLastWriteTime(subassemblyDLL);
                    DateTime subassemblyTempalteTime = File.GetLastWriteTime(cSharpTemplate);

                    if (dllTime < subassemblyTempalteTime)
                        needRecreate = true;
                }
            }

            if (needRecreate == true)
            {
                string subassemblyCodes = File.ReadAllText(cSharpTemplate);
                // The three placeholders fix the generated class name, the XAML file name and the
                // version inside the template text.
                subassemblyCodes = subassemblyCodes.Replace("%SubassemblyClassName_Proxy%", "RStO12_Tafel_2_Zeile_1_1_V2020_1");
                subassemblyCodes = subassemblyCodes.Replace("%XamlFileName_Proxy%", "92890123d5744b449895786c47365b75");
                subassemblyCodes = subassemblyCodes.Replace("%Version_Proxy%", "13.0.1361.0");

                string outputDLLPath = subassemblyDLL;
                string windowsFormsDLL = @"System.Windows.Forms.dll";
                string microsoftCSharp = @"Microsoft.CSharp.dll";
                string systemDLL = @"System.dll";

                string[] refs = new string[] { windowsFormsDLL ,microsoftCSharp ,systemDLL};

                // The old output is removed before compiling, so the compiler writes a fresh file
                // to that path.
                if (File.Exists(outputDLLPath))
                    File.Delete(outputDLLPath);

                CompileCodes(subassemblyCodes, refs, outputDLLPath);
            }

            // Loading happens whether or not a rebuild took place.
            InitializeMethods(subassemblyDLL);
        }

        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly ass = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw if the type is absent. That exception is caught
                // below, which leaves all cached fields null.
                Type type = ass.GetType("Autodesk.SubassemblyComposer.CivilRuntime." + "RStO12_Tafel_2_Zeile_1_1_V2020_1", true);
                
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

                // Passing null arguments makes Activator.CreateInstance use the type's
                // parameterless constructor.
                _subassemblyProxy = Activator.CreateInstance(type, null);
            }
            catch (System.Exception)
            {
                
            }
        }
        /// <summary>
        /// 即时编译 Subassembly 代码
        /// </summary>
        private static void CompileCodes(string sourceCodes, String[] assembliesReferenced, string outputDLLPath)
        {

            // The third argument turns on debug information, and GenerateExecutable false produces
            // a library rather than an executable.
            var assemblyParams = new CompilerParameters(assembliesReferenced, outputDLLPath, true);

            assemblyParams.GenerateExecutable = false;

            using (CSharpCodeProvider provider = new CSharpCodeProvider())
            {
                CompilerResults res = provider.CompileAssemblyFromSource(assemblyParams, sourceCodes);

                if (res.Errors.HasErrors)
                {
                    // This exception is thrown from inside the static constructor, so callers
                    // receive it wrapped in a TypeInitializationException.
                    throw new ApplicationException("Failed to compile assembly from source!" + res.Errors.ToString());
                }
            }
        }
        /// <summary>
        /// 调用代理类，Draw方法代理
        /// </summary> 
        public void Draw()
        {        
           // Calls the method without arguments on the shared proxy instance and discards any
           // return value.
           _DrawMethod.Invoke(_subassemblyProxy, null);
        }        
        
        /// <summary>
        /// 调用代理类，GetLogicalNames方法代理
        /// </summary> 
        public void GetLogicalNames()
        {        
           _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        
        /// <summary>
        /// 调用代理类，GetOutputParameters方法代理
        /// </summary> 
        public void GetOutputParameters()
        {        
           _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        
        /// <summary>
        /// 调用代理类，GetInputParameters方法代理
        /// </summary> 
        public void GetInputParameters()
        {        
           _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
              
    }
}
