/*
 * Rebuilds a helper assembly next to this one when needed, loads it, and forwards four public
 * calls to an object inside it through reflection. The static constructor compiles when the DLL is
 * absent, or when it is older than a template file found beside the host executable. To compile,
 * it fills placeholders in the template text and passes the result to CompileCodes.
 * InitializeMethods then loads the DLL and caches four MethodInfo objects and one proxy instance
 * in static fields shared by every instance. The public methods pass no arguments and discard what
 * the proxy returns.
 */
namespace Subassembly {
    
    internal class SEC_GRAL_PROYECTO_V25 {
        
        /// <summary>
        /// The one proxy object that every instance of this class invokes against, created once by
        /// InitializeMethods.
        /// </summary>
        private static object _subassemblyProxy;
        
        /// <summary>
        /// Looked up by name only, so it stays null if the proxy type has no public Draw, and
        /// GetMethod throws AmbiguousMatchException if that name is overloaded.
        /// </summary>
        private static System.Reflection.MethodInfo _DrawMethod;
        
        private static System.Reflection.MethodInfo _GetLogicalNamesMethod;
        
        private static System.Reflection.MethodInfo _GetInputParametersMethod;
        
        private static System.Reflection.MethodInfo _GetOutputParametersMethod;
        
        static SEC_GRAL_PROYECTO_V25() {
            // Create the proxy if necessary
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;
            // The proxy DLL
            string assemblyFolderPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string proxyDLLFile = System.IO.Path.Combine(assemblyFolderPath, "2cc41722248042d8aebbba7631192401_Proxy.dll");
            string hostFolderPath = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            // The proxy template file
            string ProxyTemplatePath = System.IO.Path.Combine(hostFolderPath, "ProxyDllTemplate.tpl");
            // Three outcomes: no DLL means compile, a DLL written before the template was last
            // saved means compile, and a DLL with no template is reused as it is.
            bool isRecompile = false;
            if (!System.IO.File.Exists(proxyDLLFile)) {
                isRecompile = true;
            }
            else {
                if (System.IO.File.Exists(ProxyTemplatePath)) {
                    System.DateTime proxyDLLFileLastWritten = System.IO.File.GetLastWriteTime(proxyDLLFile);
                    System.DateTime proxyTemplateLastWritten = System.IO.File.GetLastWriteTime(ProxyTemplatePath);
                    if ((proxyDLLFileLastWritten < proxyTemplateLastWritten)) {
                        isRecompile = true;
                    }
                }
                else {
                    // no need to recompile a new one. Use existing one anyways.
                    isRecompile = false;
                }
            }
            if (isRecompile) {
                // Each Replace swaps every occurrence of its placeholder, so the template's class
                // name and file stem must line up with the type name InitializeMethods asks for.
                string proxyTemplate = System.IO.File.ReadAllText(ProxyTemplatePath);
                string sourceCodes = proxyTemplate.Replace("%SubassemblyClassName_Proxy%", "SEC_GRAL_PROYECTO_V25");
                sourceCodes = sourceCodes.Replace("%XamlFileName_Proxy%", "2cc41722248042d8aebbba7631192401");
                sourceCodes = sourceCodes.Replace("%Version_Proxy%", "13.3.854.0");
                string winformsAssembly = "System.Windows.Forms.dll";
                string csharpAssembly = "Microsoft.CSharp.dll";
                string systemAssembly = "System.dll";
                // The template's source compiles against these references only.
                string[] assembliesReferenced = new string[] {
                        winformsAssembly,
                        csharpAssembly,
                        systemAssembly};
                // The stale DLL is removed before compiling, and Delete throws if the file is in
                // use.
                if (System.IO.File.Exists(proxyDLLFile)) {
                    System.IO.File.Delete(proxyDLLFile);
                }
                CompileCodes(sourceCodes, assembliesReferenced, proxyDLLFile);
            }
            // Initialize the methods
            InitializeMethods(proxyDLLFile);
        }
        
        private static void InitializeMethods(string dllFile) {
            try {
                // Any failure here, such as a missing DLL, a missing type or a failing
                // constructor, is rethrown with its cause, so the static constructor fails.
                System.Reflection.Assembly asm = System.Reflection.Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw instead of returning null, so the
                // template must produce exactly this namespace and class name.
                System.Type subassemblyProxyType = asm.GetType("Autodesk.SubassemblyComposer.CivilRuntime.SEC_GRAL_PROYECTO_V25", true);
                _DrawMethod = subassemblyProxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = subassemblyProxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = subassemblyProxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = subassemblyProxyType.GetMethod("GetOutputParameters");
                // CreateInstance needs a public parameterless constructor on the proxy type.
                _subassemblyProxy = System.Activator.CreateInstance(subassemblyProxyType);
            }
            catch (System.Exception ex) {
                throw new System.ApplicationException("Failed to load the proxy DLL " + dllFile, ex);
            }
        }
        
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath) {
            // Compile assembly
            System.CodeDom.Compiler.CompilerParameters compilerParams = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            compilerParams.GenerateExecutable = false;
            using (Microsoft.CSharp.CSharpCodeProvider csCompiler = new Microsoft.CSharp.CSharpCodeProvider()) {
                // Compile the source into the DLL file
                System.CodeDom.Compiler.CompilerResults compilerResults = csCompiler.CompileAssemblyFromSource(compilerParams, sourceCodes);
                // Warnings alone do not stop the build; on errors, the message lists each
                // CompilerError on its own line.
                if (compilerResults.Errors.HasErrors) {
                    throw new System.ApplicationException("Failed to compile assembly from source!" + System.Environment.NewLine + string.Join(System.Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>(compilerResults.Errors)));
                }
            }
        }
        
        /// <summary>
        /// Each forwarding method invokes with a null argument list, so the proxy method must take
        /// no parameters, and any exception it throws arrives wrapped in TargetInvocationException.
        /// </summary>
        public void Draw() {
            _DrawMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetLogicalNames() {
            _GetLogicalNamesMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetOutputParameters() {
            _GetOutputParametersMethod.Invoke(_subassemblyProxy, null);
        }
        
        public void GetInputParameters() {
            _GetInputParametersMethod.Invoke(_subassemblyProxy, null);
        }
    }
}
