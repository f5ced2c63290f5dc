/*
 * Keeps a compiled proxy assembly beside this assembly and forwards calls to it. The static
 * constructor decides whether to rebuild the proxy from a text template in the application folder.
 * When needed, it compiles the proxy with the CodeDOM C# provider. It then loads the proxy and
 * caches one shared proxy instance plus four method handles. The four public methods depend on
 * that shared state, so they only work once the type initializer has succeeded; each calls the
 * matching proxy method with no arguments and ignores any result.
 */
using System;

namespace Subassembly
{
    internal class Noppenbord_Halle_V2021
    {
        private static object _subassemblyProxy = null;
        private static System.Reflection.MethodInfo _DrawMethod = null;
        private static System.Reflection.MethodInfo _GetLogicalNamesMethod = null;
        private static System.Reflection.MethodInfo _GetInputParametersMethod = null;
        private static System.Reflection.MethodInfo _GetOutputParametersMethod = null;

        static Noppenbord_Halle_V2021()
        {
			// The proxy DLL lives in the folder of the executing assembly, while the template is
			// looked up beside the host executable.
			string fileFolder = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string dllFileName = "1f7f2b3e211c44c8a7180310e56d188b" + "_" + "Proxy.dll";
            string dllFile = System.IO.Path.Combine(fileFolder, dllFileName);
			
			string applicationFolder = System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            string templateFile = System.IO.Path.Combine(applicationFolder, "ProxyDllTemplate.tpl");

            bool shouldCompile = false;

            // A rebuild happens when the DLL is missing, or when the template exists and was
            // written later than the DLL; with no template, an existing DLL is used as it is.
            if (!System.IO.File.Exists(dllFile))
                shouldCompile = true;
            else
            {
                if (System.IO.File.Exists(templateFile))
                {
					//check file time
					DateTime subassemblyTime = System.IO.File.GetLastWriteTime(dllFile);
					DateTime templateTime = System.IO.File.GetLastWriteTime(templateFile);
					// For example, a DLL last written earlier than the template's last save gives
					// true here and forces a rebuild.
					if (subassemblyTime < templateTime)
						shouldCompile = true;
                }
            }

			if (shouldCompile)
			{
                string sourceCodeTemplate = System.IO.File.ReadAllText(templateFile);
                // The three placeholders are filled with fixed values, so the generated source
                // declares the proxy type that InitializeMethods later looks up by name.
                string sourceCode = sourceCodeTemplate.Replace("%SubassemblyClassName_Proxy%", "Noppenbord_Halle_V2021");
                sourceCode = sourceCode.Replace("%XamlFileName_Proxy%", "1f7f2b3e211c44c8a7180310e56d188b");
                sourceCode = sourceCode.Replace("%Version_Proxy%", "13.0.1361.0");
                
                string[] references = { "System.Windows.Forms.dll", "Microsoft.CSharp.dll", "System.dll" };
				// The stale DLL is removed before the new one is compiled to the same path.
				if (System.IO.File.Exists(dllFile))
					System.IO.File.Delete(dllFile);
					
                CompileCodes(sourceCode, references, dllFile);
			}

            InitializeMethods(dllFile);
        }
		
		/// <summary>
		/// Any load or reflection failure is thrown with its cause, so the type initializer fails.
		/// </summary>
		private static void InitializeMethods(string dllFile)
		{
            try
            {
                var assembly = System.Reflection.Assembly.LoadFrom(dllFile);
                // Passing true makes a missing type throw, which the catch below wraps with its
                // cause.
                Type proxyType = assembly.GetType("Autodesk.SubassemblyComposer.CivilRuntime.Noppenbord_Halle_V2021", true);
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");
                // One proxy object is created for the whole type and shared by all instances of
                // this class.
                _subassemblyProxy = Activator.CreateInstance(proxyType);
            }
            catch (Exception ex) { throw new ApplicationException("Failed to load the proxy library!", ex); }
		}
		
        private static void CompileCodes(string sourceCodes, string[] assembliesReferenced, string outputDLLPath)
        {
            // The third argument asks for debug information; together with GenerateExecutable set
            // to false, this writes a library to outputDLLPath.
            System.CodeDom.Compiler.CompilerParameters cp = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath, true);
            cp.GenerateExecutable = false;
            using(Microsoft.CSharp.CSharpCodeProvider provider = new Microsoft.CSharp.CSharpCodeProvider())
            {
                System.CodeDom.Compiler.CompilerResults cr = provider.CompileAssemblyFromSource(cp, sourceCodes);
                // All compiler errors are joined into the exception message, one per line, so the
                // failure carries their text.
                if (cr.Errors.HasErrors)
                {
                    string errors = "";
                    foreach (System.CodeDom.Compiler.CompilerError error in cr.Errors)
                        errors += Environment.NewLine + error.ToString();
                    throw new ApplicationException("Failed to compile assembly from source!" + errors);
                }
            }
        }

        public void Draw()
        {
            // Passing null calls the proxy's Draw with no parameters, and its return value is not
            // used.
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
