using System;
using System.IO;
using System.Xml;
using TestDriven.TestRunner.Framework;
using TestDriven.TestRunner.Runtimes;

namespace RunTest
{
	/// <summary>
	/// Does the part of the host that loads the runner plug-in: RunTest &lt;runner config file&gt;
	/// &lt;assembly&gt; [&lt;test name&gt;]. Exits 0 when the test passed.
	/// </summary>
	class Program : ITestListener, ITraceListener
	{
		static int Main(string[] args) {
			if (args.Length < 2) {
				Console.Error.WriteLine("usage: RunTest <runner config file> <assembly> [<test name>]");
				return 1;
			}

			// The root element is the runner's section; loading from a file gives it a BaseURI
			XmlDocument config = new XmlDocument();
			config.Load(args[0]);
			ITestRunner runner = (ITestRunner)new RuntimesTestRunner().Create(null, null, config.DocumentElement);

			TestRunResult result = runner.Run(new Program(), new Program(), Path.GetFullPath(args[1]), args.Length > 2 ? args[2] : null);
			Console.WriteLine("Result: {0}, executed: {1}, {2}", result.Name, result.IsExecuted, result.IsSuccess ? "success" : "failure");
			if (result.StackTrace != null) Console.WriteLine(result.StackTrace);
			return result.IsSuccess ? 0 : 1;
		}

		public void WriteLine(string text, string category) {
			Console.WriteLine("[{0}] {1}", category, text.TrimEnd());
		}

		public void TestFinished(TestResultSummary summary) {
			Console.WriteLine("Finished {0}: {1} test(s), {2}, {3}", summary.Name, summary.TotalTests, summary.IsExecuted ? "executed" : "not executed", summary.IsSuccess ? "passed" : "failed");
		}
	}
}
