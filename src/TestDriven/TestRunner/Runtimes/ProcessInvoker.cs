using System;
using System.IO;
using System.Xml;
using System.Diagnostics;

namespace TestDriven.TestRunner.Runtimes
{
	/// <summary>
	/// Sets up the start of the runner executable that runs one test, and removes the config
	/// file it wrote for that runner when disposed.
	/// </summary>
	public class ProcessInvoker : IDisposable {

		/// <summary>
		/// Points the start at Runner.exe, or Runner32.exe for a 32-bit image, beside this
		/// assembly. A config document given is saved as the runner's own app.config.
		/// </summary>
		public ProcessInvoker(bool is32Bit, XmlDocument configFile, string assemblyPath, string testPath) {
			// CodeBase, not Location: a shadow copy of this assembly has no runner beside it
			string directory = Path.GetDirectoryName(new Uri(typeof(ProcessInvoker).Assembly.CodeBase).LocalPath);
			string runnerPath = Path.Combine(directory, is32Bit ? "Runner32.exe" : "Runner.exe");

			if (configFile != null) {
				_configPath = runnerPath + ".config";
				configFile.Save(_configPath);
			}

			_startInfo = new ProcessStartInfo(runnerPath, "\"" + assemblyPath + "\" \"" + testPath + "\"");
		}

		/// <summary>
		/// How the runner is started.
		/// </summary>
		public ProcessStartInfo StartInfo {
			get {return _startInfo;}
		}

		/// <summary>
		/// Deletes the config file written for the runner, if any.
		/// </summary>
		public void Dispose() {
			if (_configPath != null) File.Delete(_configPath);
		}

		// The start of the runner
		ProcessStartInfo _startInfo;

		// The runner's config file, when one was written
		string _configPath;
	}
}
