namespace TestDriven.TestRunner.Framework
{
	/// <summary>
	/// Receives the output of a test run.
	/// </summary>
	public interface ITraceListener
	{
		void WriteLine(string text, string category);
	}
}
