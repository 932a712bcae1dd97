using System;

namespace Samples32
{
	public class Samples
	{
		// Names the runner executable that runs this test
		public void PrintRunner() {
			Console.WriteLine(AppDomain.CurrentDomain.FriendlyName);
		}
	}
}
