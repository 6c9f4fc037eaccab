/*
 * Wraps a proxy class that is compiled and loaded at run time. On first use, the static
 * constructor decides whether the proxy DLL beside this assembly must be rebuilt from a template
 * beside the host executable. When it must, the constructor fills the template's placeholders and
 * compiles it with CodeDom, and only then loads the DLL by reflection. It caches four MethodInfo
 * objects and one proxy instance in static fields, so every instance of this class forwards its
 * calls to that same shared proxy object.
 */
using System;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Reflection;

namespace Subassembly
{
    class  CH_DE_Fahrbahn_V2020
    {
        /// <summary>
        /// Set once by InitializeMethods; each public method invokes its MethodInfo on this one
        /// object.
        /// </summary>
        static object _subassemblyProxy;
        static System.Reflection.MethodInfo _DrawMethod;
        static System.Reflection.MethodInfo _GetLogicalNamesMethod;
        static System.Reflection.MethodInfo _GetInputParametersMethod;
        static System.Reflection.MethodInfo _GetOutputParametersMethod;

        /// <summary>
        /// Runs once per AppDomain before first use; if compiling or loading the proxy fails, it
        /// throws and the type is unusable (TypeInitializationException).
        /// </summary>
        static CH_DE_Fahrbahn_V2020()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // The DLL path comes from this assembly's folder, while the template path comes from
            // the host executable's folder, so the two files may sit in different directories.
            string dllFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "73f800fe7c654f7a99c909f6eff9653e_Proxy.dll");
            string templateFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ProxyDllTemplate.tpl");
            bool NeedRecompile = false;
            if (!File.Exists(dllFile))
                NeedRecompile = true;
            else
            {
                if (File.Exists(templateFile))
                {
                    // Rebuild only when the template is newer than the DLL; an equal timestamp
                    // keeps the existing DLL, and so does a missing template.
                    if (File.GetLastWriteTime(dllFile) < File.GetLastWriteTime(templateFile))
                        NeedRecompile = true;
                }
            }
            if (NeedRecompile)
            {
                // When the DLL is missing, this read runs whether or not the template exists, and
                // File.ReadAllText throws if it does not.
                string strSrcCode = File.ReadAllText(templateFile);
                // Each Replace changes every occurrence of that placeholder; any other placeholder
                // text stays in the source as written.
                strSrcCode = strSrcCode.Replace("%SubassemblyClassName_Proxy%", "CH_DE_Fahrbahn_V2020");
                strSrcCode = strSrcCode.Replace("%XamlFileName_Proxy%", "73f800fe7c654f7a99c909f6eff9653e");
                strSrcCode = strSrcCode.Replace("%Version_Proxy%", "13.0.613.0");

                string systemWindowsFormsDLL = "System.Windows.Forms.dll";
                string microsoftCSharpDLL = "Microsoft.CSharp.dll";
                string systemDLL = "System.dll";
                // Only these three assemblies are passed to the compiler as references.
                string[] assemblies = new string[]
                {
                    systemWindowsFormsDLL,
                    microsoftCSharpDLL,
                    systemDLL,
                };
                // With the old DLL deleted first, a failed compile leaves no DLL, so the next load
                // rebuilds it.
                if (File.Exists(dllFile))
                    File.Delete(dllFile);
                CompileCodes(strSrcCode, assemblies, dllFile);
            }

            // Runs on both paths, after any rebuild has written the file.
            InitializeMethods(dllFile);
        }
        private static void InitializeMethods(string dllFile)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(dllFile);
                // Passing true throws TypeLoadException if the name is absent; the catch below
                // then throws it on with the cause.
                Type type = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.CH_DE_Fahrbahn_V2020", true);
                // GetMethod matches by name only: it returns null when no public method has that
                // name and throws AmbiguousMatchException on overloads, which the catch wraps.
                _DrawMethod = type.GetMethod("Draw");
                _GetLogicalNamesMethod = type.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = type.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = type.GetMethod("GetOutputParameters");

                // Needs a public parameterless constructor on the proxy type.
                _subassemblyProxy = Activator.CreateInstance(type);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to load the proxy assembly!", ex);
            }
        }
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information; the DLL is written to outputDLLPath.
            System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParameters.GenerateExecutable = false;
            using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults compres = provider.CompileAssemblyFromSource(compilerParameters, sourceCodes);
                // Only errors stop the build; warnings are ignored.
                if (compres.Errors.HasErrors)
                {
                    throw new ApplicationException("Failed to compile assembly from source!" + compres.Errors.ToString());
                }
            }
        }

        public void Draw()
        {
            // Passing null arguments requires a parameterless proxy method; its return value is
            // dropped, and any exception it throws arrives wrapped in TargetInvocationException.
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
