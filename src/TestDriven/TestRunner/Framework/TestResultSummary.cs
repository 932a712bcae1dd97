namespace TestDriven.TestRunner.Framework
{
	/// <summary>
	/// The outcome of one finished test.
	/// </summary>
	public class TestResultSummary
	{
		public string Name;
		public string TestRunner;
		public bool IsExecuted;
		public bool IsSuccess;
		public bool IsFailure;
		public string Message;
		public string StackTrace;
		public int TotalTests;
	}
}
