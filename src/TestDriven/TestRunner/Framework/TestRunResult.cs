namespace TestDriven.TestRunner.Framework
{
	/// <summary>
	/// The outcome of a test run, in the same parts as a finished test's summary.
	/// </summary>
	public class TestRunResult : TestResultSummary
	{
	}
}
