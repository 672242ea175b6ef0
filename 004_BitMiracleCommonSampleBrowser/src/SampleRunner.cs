using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace BitMiracle.Common.SampleBrowser
{
    /// <summary>
    /// Compiles a sample's source in memory and runs its static Main with the working directory as
    /// the current directory, so the sample finds "Sample Data" and writes its output there.
    /// </summary>
    internal class SampleRunner
    {
        /// <summary>
        /// Framework assemblies the samples use.
        /// </summary>
        static readonly string[] FrameworkAssemblies = { "System.dll", "System.Core.dll", "System.Drawing.dll" };

        /// <summary>
        /// Library assemblies the samples use, looked up in the sample browser's folder.
        /// </summary>
        static readonly string[] LibraryAssemblies =
        {
            "BitMiracle.Quaralix.Pdf.dll", "BitMiracle.Quaralix.Pdf.Gdi.dll", "BitMiracle.Quaralix.Pdf.Layout.dll"
        };

        private string m_workingDirectory;

        public SampleRunner(string workingDirectory)
        {
            m_workingDirectory = workingDirectory;
        }

        public string WorkingDirectory
        {
            get { return m_workingDirectory; }
        }

        /// <summary>
        /// Returns the compiler's errors; the sample is run only when there are none. The main
        /// class is matched by its name or full name. An exception thrown by the sample reaches the
        /// caller as it was thrown.
        /// </summary>
        public CompilerErrorCollection Run<TProvider>(string source, string mainClass)
            where TProvider : CodeDomProvider, new()
        {
            CompilerParameters parameters = new CompilerParameters();
            parameters.GenerateInMemory = true;
            parameters.GenerateExecutable = false;
            parameters.ReferencedAssemblies.AddRange(FrameworkAssemblies);

            // The application folder, not Assembly.Location, which may be a shadow copy.
            string libraryFolder = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string library in LibraryAssemblies)
                parameters.ReferencedAssemblies.Add(Path.Combine(libraryFolder, library));

            CompilerResults results;
            using (TProvider provider = new TProvider())
                results = provider.CompileAssemblyFromSource(parameters, source);

            if (results.Errors.HasErrors)
                return results.Errors;

            MethodInfo main = findMain(results.CompiledAssembly, mainClass);
            string previousDirectory = Directory.GetCurrentDirectory();
            Directory.SetCurrentDirectory(m_workingDirectory);
            try
            {
                object[] args = (main.GetParameters().Length == 0 ? null : new object[] { new string[0] });
                main.Invoke(null, args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            finally
            {
                Directory.SetCurrentDirectory(previousDirectory);
            }

            return results.Errors;
        }

        private static MethodInfo findMain(Assembly assembly, string mainClass)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.Name != mainClass && type.FullName != mainClass)
                    continue;

                MethodInfo main = type.GetMethod("Main", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (main != null)
                    return main;
            }

            throw new MissingMethodException(string.Format("The class {0} has no static Main method", mainClass));
        }
    }
}
