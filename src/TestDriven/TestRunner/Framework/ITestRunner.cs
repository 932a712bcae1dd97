namespace TestDriven.TestRunner.Framework
{
	/// <summary>
	/// Runs a test and reports on it.
	/// </summary>
	public interface ITestRunner
	{
		TestRunResult Run(ITestListener testListener, ITraceListener traceListener, string assemblyPath, string testPath);

		void Abort();
	}
}
