/*
 * Builds and loads a proxy assembly when the class is first used, then forwards four calls to it
 * by reflection. The static constructor compares file timestamps to decide whether to regenerate
 * the proxy DLL from a text template. When it regenerates, it fills the template placeholders and
 * compiles the result with the CodeDOM C# compiler, then loads the DLL. InitializeMethods caches
 * the proxy type's Draw, GetLogicalNames, GetInputParameters and GetOutputParameters methods, plus
 * one proxy instance, in static fields, so every wrapper instance shares the same proxy object.
 * The public methods invoke those cached methods with no arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Subassembly
{
    class UpstandKerbTypeB_D11
    {
        /// <summary>
        /// Shared by all instances; created once in InitializeMethods and used as the target of
        /// every Invoke call below.
        /// </summary>
        private static object _subassemblyProxy = null;
        private static MethodInfo _DrawMethod = null;
        private static MethodInfo _GetLogicalNamesMethod = null;
        private static MethodInfo _GetInputParametersMethod = null;
        private static MethodInfo _GetOutputParametersMethod = null;
		
        /// <summary>
        /// Runs once per AppDomain before first use. Regeneration happens when the proxy DLL is
        /// missing or older than the template; if the DLL exists but the template does not, the
        /// existing DLL is loaded.
        /// </summary>
        static UpstandKerbTypeB_D11()
        {
            string dllFile;
            string proxyDLL = "0de4cb36594144ffa20b2cbed0793d29_Proxy.dll";
            // The proxy DLL sits beside this assembly, while the template is looked up beside the
            // host executable, so the two directories can differ.
            string currentDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            dllFile = Path.Combine(currentDir, proxyDLL);
            string appDir = Path.GetDirectoryName(Application.ExecutablePath); 
            string templateFile = Path.Combine(appDir, "ProxyDllTemplate.tpl"); 
            bool needRegenerate = false;
            if (!File.Exists(dllFile)) 
                needRegenerate = true; 
            else
            {
                if (File.Exists(templateFile))
                {
                    DateTime lastWriteTime_proxyDll = File.GetLastWriteTime(dllFile);
                    DateTime lastWriteTime_template = File.GetLastWriteTime(templateFile);
                    // A DLL written earlier than the template counts as stale; for example, saving
                    // the template after the last compile makes needRegenerate true.
                    if (lastWriteTime_proxyDll < lastWriteTime_template) 
                        needRegenerate = true;
                }
                else
                {
                    // Template doesn't exist, neither do we want to update the proxy dll: the
                    // existing one is loaded below.

                }
            }
            
            if (needRegenerate)
            {
                // Read the template file for class definitions
                string template = File.ReadAllText(templateFile);

                // Substitute the parameters, e.g. classname GUID version, etc.
                string proxyCodes = template.Replace("%SubassemblyClassName_Proxy%", "UpstandKerbTypeB_D11");
                proxyCodes = proxyCodes.Replace("%XamlFileName_Proxy%", "0de4cb36594144ffa20b2cbed0793d29");
                proxyCodes = proxyCodes.Replace("%Version_Proxy%", "13.4.1358.0");
                string[] assembliesToUse = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };

                // Removes the stale DLL so the compiler writes a fresh file at the same path.
                if (File.Exists(dllFile))
                    File.Delete(dllFile);

                // Compile
                CompileCodes(proxyCodes, assembliesToUse, dllFile);
            }

            InitializeMethods(dllFile);
        }

        private static void InitializeMethods(string dllFile)
        {
            // Any load or reflection failure is thrown on with its cause, as a compile error is.
            try
            {
                System.Reflection.Assembly asm = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw when the type is absent, and the catch below
                // wraps that failure.
                Type t = asm.GetType("Autodesk.SubassemblyComposer.CivilRuntime.UpstandKerbTypeB_D11", true);
                _DrawMethod = t.GetMethod("Draw");
                _GetLogicalNamesMethod = t.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = t.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = t.GetMethod("GetOutputParameters");
                _subassemblyProxy = Activator.CreateInstance(t);
            }
            catch (Exception ex)
            {
                throw new ApplicationException("Failed to load proxy assembly!", ex);
            }
        }

        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information; with GenerateExecutable false, the
            // output is a class library written to outputDLLPath.
            System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
            using (Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCodes);
                // All compiler messages are joined one per line after the headline, so the
                // exception text lists all of them.
                if (cr.Errors.HasErrors)
                    throw new ApplicationException("Failed to compile assembly from source!" + Environment.NewLine + string.Join(Environment.NewLine, cr.Errors.Cast<object>()));
            }
        }

        public void Draw()
        {
            // An exception raised inside the proxy method reaches the caller wrapped in
            // TargetInvocationException, and any value the method returns is discarded.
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
