namespace TestDriven.TestRunner.Framework
{
	/// <summary>
	/// Told of each test that finishes.
	/// </summary>
	public interface ITestListener
	{
		void TestFinished(TestResultSummary summary);
	}
}
