/*
 * Drives RuntimesTestRunner end to end, as a host does. Each test writes a runner section to a
 * config file in a new temporary folder. It loads that file with XmlDocument.Load and creates the
 * runner from it, then runs a Samples method in a runner process, with a Listener collecting the
 * summaries and output. The tests cover path resolution in Create and the results for passing,
 * failing and unresolved tests. They also cover an app.config given to the runner, the command
 * file for a runtime command, Abort, the 32-bit runner for an x86 assembly, and heavy stdout
 * output followed by stderr.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using TestDriven.TestRunner.Framework;
using TestDriven.TestRunner.Runtimes;
using Xunit;

namespace Tests
{
	// Runs the samples through RuntimesTestRunner as a host does: a runner config file loaded
	// with XmlDocument.Load and handed to Create, then Run or Abort.
	public class RunnerTests
	{
		// Where the build puts this assembly, the runners and the 32-bit samples
		internal static readonly string Folder = Path.GetDirectoryName(new Uri(typeof(RunnerTests).Assembly.CodeBase).LocalPath);
		/// <summary>
		/// Run uses this assembly when no other is given, since it holds the Samples class.
		/// </summary>
		static readonly string TestAssembly = Path.Combine(Folder, "Tests.dll");

		class Listener : ITestListener, ITraceListener
		{
			/// <summary>
			/// Summaries are kept in the order the runner reports them.
			/// </summary>
			public List<TestResultSummary> Finished = new List<TestResultSummary>();
			public string Out = "";

			public void TestFinished(TestResultSummary summary) { Finished.Add(summary); }

			/// <summary>
			/// Each category and text are joined with no separator between calls, so the assertions
			/// use StartsWith and Contains rather than exact matches.
			/// </summary>
			public void WriteLine(string text, string category) { Out += category + ": " + text; }
		}

		// Writes the runner's section to a config file in a new folder, with an app.config beside it
		static RuntimesTestRunner Configure(string attributes, out string folder) {
			// A random folder name keeps each call's config files apart from other runs.
			folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			Directory.CreateDirectory(folder);
			// The attributes are pasted in as raw XML text, so the caller must pass well-formed
			// attribute syntax; an empty string gives a bare runner element.
			File.WriteAllText(Path.Combine(folder, "runner.config"), "<runner " + attributes + " />");
			// Supplies the greeting that PrintSetting prints, but only when configPath points at
			// this file.
			File.WriteAllText(Path.Combine(folder, "app.config"), "<configuration><appSettings><add key=\"greeting\" value=\"hello from app.config\" /></appSettings></configuration>");
			XmlDocument document = new XmlDocument();
			// Load, unlike LoadXml, gives the element a BaseURI, which Create needs to resolve
			// relative paths against this folder.
			document.Load(Path.Combine(folder, "runner.config"));
			return (RuntimesTestRunner)new RuntimesTestRunner().Create(null, null, document.DocumentElement);
		}

		static RuntimesTestRunner Configure(string attributes) {
			string folder;
			return Configure(attributes, out folder);
		}

		/// <summary>
		/// One Listener serves as both the test listener and the trace listener.
		/// </summary>
		static TestRunResult Run(ITestRunner runner, Listener listener, string test, string assembly = null) {
			return runner.Run(listener, listener, assembly ?? TestAssembly, test);
		}

		[Fact]
		public void Create_ResolvesPathsAgainstTheConfigFilesFolder() {
			string folder;
			// runtimePath "rt/mono" becomes folder/rt/mono, and frameworkDir "../fw" becomes the
			// fw folder beside it, made canonical by GetFullPath. runtimeCommand and
			// frameworkVersion are kept as given.
			RuntimesTestRunner runner = Configure("runtimeCommand=\"cmd\" runtimePath=\"rt/mono\" configPath=\"app.config\" frameworkDir=\"../fw\" frameworkVersion=\"v2.0\"", out folder);

			Assert.Equal("cmd", runner.RuntimeCommand);
			Assert.Equal(Path.Combine(folder, "rt", "mono"), runner.RuntimePath);
			Assert.Equal(Path.Combine(folder, "app.config"), runner.ConfigPath);
			Assert.Equal(Path.GetFullPath(Path.Combine(folder, "..", "fw")), runner.FrameworkDir);
			Assert.Equal("v2.0", runner.FrameworkVersion);
		}

		[Fact]
		public void Create_RefusesANodeWithoutBaseURIAndABadBoolean() {
			XmlDocument document = new XmlDocument();
			document.LoadXml("<runner />");
			// A node from LoadXml has no BaseURI, so Create refuses it.
			Assert.Throws<ApplicationException>(() => new RuntimesTestRunner().Create(null, null, document.DocumentElement));
			// "yes" is not accepted as a boolean value.
			Assert.Throws<FormatException>(() => Configure("dllLoad=\"yes\""));
		}

		[Fact]
		public void Run_PassingTest_ReportsSuccessAndOutput() {
			Listener listener = new Listener();
			TestRunResult result = Run(Configure(""), listener, "M:Tests.Samples.Pass");

			Assert.True(result.IsExecuted && result.IsSuccess && !result.IsFailure);
			Assert.Equal(1, result.TotalTests);
			Assert.Single(listener.Finished);
			Assert.True(listener.Finished[0].IsSuccess);
			// Pass writes to the console before it traces, so the first line reported carries the
			// "out" category. The runner sends trace output to stdout as well, so "traced" also
			// reaches Out.
			Assert.StartsWith("out: ", listener.Out);
			Assert.Contains("hello from the test", listener.Out);
			Assert.Contains("traced", listener.Out);
		}

		[Fact]
		public void Run_FailingTest_ReportsTheException() {
			Listener listener = new Listener();
			TestRunResult result = Run(Configure(""), listener, "M:Tests.Samples.Fail");

			Assert.True(result.IsExecuted && result.IsFailure && !result.IsSuccess);
			// StackTrace carries the exception text the runner wrote to stderr, with its type and
			// message.
			Assert.Contains("InvalidOperationException: boom", result.StackTrace);
			Assert.True(listener.Finished[0].IsFailure);
		}

		[Fact]
		public void Run_UnresolvedTest_ReportsFailedAndNotExecuted() {
			TestRunResult result = Run(Configure(""), new Listener(), "M:Tests.Samples.Missing");

			// The runner couldn't find the method, so nothing ran, yet the result still counts as
			// a failure.
			Assert.False(result.IsExecuted);
			Assert.True(result.IsFailure);
			Assert.Contains("Missing", result.StackTrace);
		}

		[Fact]
		public void Run_WithConfigPath_TestReadsItAsAppConfig() {
			Listener listener = new Listener();
			Run(Configure("configPath=\"app.config\""), listener, "M:Tests.Samples.PrintSetting");

			Assert.Contains("hello from app.config", listener.Out);
			// The config saved as Runner.exe.config beside the runner for this run must be gone
			// once the run ends.
			Assert.False(File.Exists(Path.Combine(Folder, "Runner.exe.config")));
		}

		[Fact]
		public void Run_WithRuntimeCommand_WritesTheCommandFile() {
			// Each macro is replaced in the command text that is written to Runner.bat.
			RuntimesTestRunner runner = Configure("runtimeCommand=\"$(TargetPath) $(Arguments) $(EscapedArguments) $(AssemblyPath) $(TypeName) $(MemberName)\"");
			try {
				Run(runner, new Listener(), "M:Tests.Samples.Pass");
			}
			// Only Windows' command interpreter starts a .bat file
			catch (Win32Exception) when (Environment.OSVersion.Platform != PlatformID.Win32NT) {
			}

			string arguments = "\"" + TestAssembly + "\" \"M:Tests.Samples.Pass\"";
			// TargetPath becomes the runner's path and Arguments the quoted assembly and test.
			// EscapedArguments is the same text with each quote escaped by a backslash, and
			// AssemblyPath appears unquoted. TypeName and MemberName split the test name into
			// "Tests.Samples" and "Pass".
			string expected = Path.Combine(Folder, "Runner.exe") + " " + arguments + " " + arguments.Replace("\"", "\\\"") + " " + TestAssembly + " Tests.Samples Pass";
			Assert.Equal(expected, File.ReadAllText(Path.Combine(Folder, "Runner.bat")));
		}

		[Fact]
		public async Task Abort_KillsTheRunningTest() {
			RuntimesTestRunner runner = Configure("");
			// Run blocks until the process ends, so it runs on a pool thread while the test calls
			// Abort.
			Task<TestRunResult> run = Task.Run(() => Run(runner, new Listener(), "M:Tests.Samples.Sleep"));

			// Abort until the run ends, as it may not have started the process yet
			for (int i = 0; i < 150 && !run.IsCompleted; i++) {
				((ITestRunner)runner).Abort();
				// Each try waits at most 200 ms, so 150 tries bound the loop at about 30 seconds,
				// well under Sleep's 60.
				await Task.WhenAny(run, Task.Delay(200));
			}

			Assert.True(run.IsCompleted);
			// A killed run reports that the test was not executed.
			Assert.False((await run).IsExecuted);
		}

		[Fact]
		public void Run_X86Assembly_UsesThe32BitRunner() {
			Listener listener = new Listener();
			// PrintRunner prints the AppDomain's friendly name, which is the runner executable's
			// file name.
			TestRunResult result = Run(Configure(""), listener, "M:Samples32.Samples.PrintRunner", Path.Combine(Folder, "Samples32.dll"));

			Assert.True(result.IsSuccess);
			Assert.Contains("Runner32.exe", listener.Out);
		}

		[Fact]
		public async Task Run_MuchOutputThenStderr_DoesNotStall() {
			RuntimesTestRunner runner = Configure("");
			// The sample writes 100000 characters to stdout before its exception text goes to
			// stderr.
			Task<TestRunResult> run = Task.Run(() => Run(runner, new Listener(), "M:Tests.Samples.MuchOutputThenFail"));

			bool finished = await Task.WhenAny(run, Task.Delay(30000)) == run;
			// A stalled run is aborted so that the test fails instead of hanging.
			if (!finished) ((ITestRunner)runner).Abort();
			Assert.True(finished);
			Assert.Contains("after much output", (await run).StackTrace);
		}
	}
}
