using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Configuration;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using TortaTec.PEToolkit;
using TortaTec.Xml.Documentation;
using TestDriven.TestRunner.Framework;

namespace TestDriven.TestRunner.Runtimes
{
	/// <summary>
	/// Runs tests in a separate process under a configured .NET runtime.
	/// </summary>
	public class RuntimesTestRunner : ITestRunner, IConfigurationSectionHandler {

        #region IConfigurationSectionHandler Members

        /// <summary>
        /// Returns this instance, so the configured runner is what the configuration system hands
        /// back.
        /// </summary>
        public object Create(object parent, object configContext, System.Xml.XmlNode section) {
            string baseURI = section.BaseURI;
            // Relative paths in the section are resolved against the config file's directory, so
            // that file's location is needed.
            if (baseURI == null || baseURI.Length == 0) throw new ApplicationException("XmlNode doesn't doesn't have a BaseURI");

            // Where the app's config file is
            _baseDirectory = Path.GetDirectoryName(new System.Uri(baseURI).LocalPath);

            // Print debug strings
            XmlAttribute debugString = section.Attributes["debugString"];
            // Boolean.Parse throws on anything other than true or false, whatever the case.
            if (debugString != null) _debugString = Boolean.Parse(debugString.Value);

            // The dllLoad setting
            XmlAttribute dllLoad = section.Attributes["dllLoad"];
            if (dllLoad != null) _dllLoad = Boolean.Parse(dllLoad.Value);

            // The runtimeCommand to use
            XmlAttribute runtimeCommand = section.Attributes["runtimeCommand"];
            if (runtimeCommand != null) _runtimeCommand = runtimeCommand.Value;

            // The runtimePath to use
            XmlAttribute runtimePath = section.Attributes["runtimePath"];
            // These paths go through toFullPath, which relies on _baseDirectory set above, so this
            // order must hold.
            if (runtimePath != null) _runtimePath = toFullPath(runtimePath.Value);

            // The configPath to use
            XmlAttribute configPath = section.Attributes["configPath"];
            if (configPath != null) _configPath = toFullPath(configPath.Value);

            // The frameworkDir to use
            XmlAttribute frameworkDir = section.Attributes["frameworkDir"];
            if (frameworkDir != null) _frameworkDir = toFullPath(frameworkDir.Value);

            // The frameworkVersion to use
            XmlAttribute frameworkVersion = section.Attributes["frameworkVersion"];
            if (frameworkVersion != null) _frameworkVersion = frameworkVersion.Value;

            return this;
        }

        #endregion

		#region Accessors
		
		/// <summary>
		/// The FrameWorkDir, or null if not configured.
		/// </summary>
		public string FrameworkDir {
			get {return _frameworkDir;}
		}

		/// <summary>
		/// The frameworkVersion, or null if not configured.
		/// </summary>
		public string FrameworkVersion {
			get {return _frameworkVersion;}
		}

		/// <summary>
		/// The runtimePath, or null if not configured.
		/// </summary>
		public string RuntimePath {
			get {return _runtimePath;}
		}

        /// <summary>
        /// The runtimeCommand, or null if not configured.
        /// </summary>
        public string RuntimeCommand {
            get {return _runtimeCommand;}
        }

		/// <summary>
		/// The configPath, or null if not configured.
		/// </summary>
		public string ConfigPath {
			get {return _configPath;}
		}

        #endregion

        #region Private Methods

        // Convert relative paths to absolute ones, using the URL of the App.Config XmlNode
        private string toFullPath(string file){
            // An absolute file makes Path.Combine ignore the base directory.
            return Path.GetFullPath(Path.Combine(_baseDirectory, file));
        }

        #endregion

        #region ITestRunner Interface Methods

        /// <summary>
		/// Runs the named tests in the named assemblies in a separate
		/// instance of the .NET runtime, as configured in the config file.
		/// </summary>
		/// <param name="testListener">Notifies test progress.</param>
		/// <param name="traceListener">Listens for trace output.</param>
		/// <param name="assemblyPath">To the test assembly.</param>
		/// <param name="testPath">To the test.</param>
		/// <returns>The result of the tests.</returns>
        public TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath) {

            // Create a fake 'app.config' XmlDocument from disk if the user specified
            XmlDocument configFile = null;
            // With no configPath, a null document goes to the invoker.
            if (_configPath != null) {
                configFile = new XmlDocument();
                configFile.Load(_configPath);
            }

            // Check if assembly is 32-bit
            bool is32BitRuntime = ImageUtilities.Is32Bit(assemblyPath);

            // Create the ProcessInvoker using the right directoryPath, and with the
            // fake app.config we've fixed up.
            using (ProcessInvoker processInvoker = new ProcessInvoker(is32BitRuntime, configFile, assemblyPath, testPath)) {

                // Get a ref to startInfo for convenience
                ProcessStartInfo startInfo = processInvoker.StartInfo;

                // Set the working directory of the new process to the same as the DLL,
                // So any test data can be loaded with a relative path
                startInfo.WorkingDirectory = Path.GetDirectoryName(assemblyPath);

                // Redirect the standard streams
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardInput = true;

                // If the user used runtimeCommand to specify a different command to
                // run the console app with, then append the FileName and Arguments
                // as parameters to that.
                if (_runtimeCommand != null) {

                    // Escape quotes for $(EscapedArguments)
                    string args = startInfo.Arguments;
                    // Each quote becomes backslash-quote so the arguments can sit inside a quoted
                    // string in the template.
                    string escArgs = args.Replace("\"", "\\\"");

                    // Build up the full command
                    string fullCommand = _runtimeCommand;
                    fullCommand = fullCommand.Replace("$(TargetPath)", startInfo.FileName);
                    fullCommand = fullCommand.Replace("$(Arguments)", args);
                    fullCommand = fullCommand.Replace("$(EscapedArguments)", escArgs);

                    // Placeholders whose value is null are left in the command as literal text.
                    if (assemblyPath != null) fullCommand = fullCommand.Replace("$(AssemblyPath)", assemblyPath);
                    if (testPath != null) {
                        string typeName = null;
                        string memberName = null;
                        string[] parameters = null;
                        string returnType = null;

                        // testPath is parsed as a documentation name; a namespace name leaves both
                        // parts null.
                        XmlDocumentationUtilities.ParseXmlName(testPath, ref typeName, ref memberName, ref parameters, ref returnType);
                        if (typeName != null) fullCommand = fullCommand.Replace("$(TypeName)", typeName);
                        if (memberName != null) fullCommand = fullCommand.Replace("$(MemberName)", memberName);
                    }
                    
                    // The bat file sits beside the runner executable and is overwritten on each
                    // run.
                    string batFile = Path.ChangeExtension(startInfo.FileName, "bat");
                    using (StreamWriter sw = new StreamWriter(batFile)) {
                        sw.Write(fullCommand);
                    }
                    // The batch file now holds the whole command line, so the arguments are
                    // cleared to keep them from being passed twice.
                    startInfo.FileName = batFile;
                    startInfo.Arguments = "";

                    Debug.WriteLine(batFile, "batFile");
                    Debug.WriteLine(fullCommand, "command");
                    Debug.WriteLine(startInfo.FileName, "FileName");
                    Debug.WriteLine(startInfo.Arguments, "Arguments");
                }

                // Override the framework version we run with
                if (_frameworkDir != null) startInfo.EnvironmentVariables["ComPlus_InstallRoot"] = _frameworkDir;

                // Figure out system version, use default if this fails
                string frameworkVersion = _frameworkVersion;
                // With no configured version, the child runs on the same runtime as this process.
                if (frameworkVersion == null) frameworkVersion = RuntimeEnvironment.GetSystemVersion();

                // Fix framework version to use
                startInfo.EnvironmentVariables["ComPlus_Version"] = frameworkVersion;

                // Don't show a console window
                startInfo.CreateNoWindow = true;

                // Start the process, releasing the one from the previous run
                if (_process != null) _process.Dispose();
                _process = Process.Start(startInfo);
	
                // Capture Trace and all others outputs
                Task<string> outputTask = _process.StandardOutput.ReadToEndAsync();
                string error = _process.StandardError.ReadToEnd();
                // Both streams are read to the end before waiting. stdout is read alongside
                // stderr, so a child that fills the stdout pipe before it closes stderr can't stall.
                string output = outputTask.Result;
                
                Debug.WriteLine(output, "output");
                Debug.WriteLine(error, "error");
	
                // Wait for it to exit
                _process.WaitForExit();

                // Get exit code
                int exitCode = _process.ExitCode;
	
                // write out the output
                if (output != string.Empty) traceListener.WriteLine(output, "out");
    
                // Build up a fake test summary
                TestResultSummary tr = new TestResultSummary();
                tr.Name = testPath;
                tr.TestRunner = this.GetType().FullName;
                // Executed means a zero exit code; a pass also needs nothing written to stderr.
                tr.IsExecuted = (exitCode == 0);
                if (exitCode == 0 && (error == null || error.Length == 0)) {
                    tr.IsSuccess = true;
                    tr.IsFailure = false;
                }
                else {
                    tr.IsSuccess = false;
                    tr.IsFailure = true;
                    tr.StackTrace = error;
                }
                // One run always reports as exactly one test.
                tr.TotalTests = 1;

                // Notify
                testListener.TestFinished(tr);
    
                // Build up a test result
                TestRunResult result = new TestRunResult();
                result.IsExecuted = tr.IsExecuted;
                result.IsFailure = tr.IsFailure;
                result.IsSuccess = tr.IsSuccess;
                result.Message = tr.Message;
                result.Name = tr.Name;
                result.StackTrace = tr.StackTrace;
                result.TestRunner = tr.TestRunner;
                result.TotalTests = tr.TotalTests;

                // Return
                return result;
            }
        }
        #endregion

		#region Helper Functions

		private static byte[] loadBytes(string file){
			using (FileStream stream = File.OpenRead(file)){
				byte[] data = new byte[stream.Length];			
				stream.Read(data,0,data.Length);
				return data;
			}
		}
		#endregion	

		# region ITestRunner implementation

		void ITestRunner.Abort(){
			// Only a process that is still running is killed; after Run, _process keeps the last
			// process started.
			if (_process != null && !_process.HasExited) _process.Kill();
		}
		# endregion

		#region Fields
		
		/// <summary>
		/// Defaults to true when the attribute is missing.
		/// </summary>
		bool _debugString = true;

		// From the 'frameworkVersion' attribute
		string _frameworkVersion;

		// From the 'runtimePath' attribute
		string _runtimePath;

        // From the 'runtimeCommand' attribute
        string _runtimeCommand;

		// From the 'frameworkDir' attribute
		string _frameworkDir;

		// From the 'configPath' attribute
		string _configPath;

		// From the 'dllLoad' attribute
		bool _dllLoad;

		// Directory of the config file
		string _baseDirectory;

		// Captured process object
		Process _process;

		#endregion fields
	}
}
