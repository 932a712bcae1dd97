/*
 * Holds the methods RunnerTests run by XML name in a runner process, one behaviour each: stdout
 * and trace output, an exception, an appSettings read, a long sleep for Abort, and heavy output
 * before an exception. Members holds one member of each kind whose XML names LibraryTests check.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading;

namespace Tests
{
	// The tests that the runner tests run in a separate process.
	public class Samples
	{
		public void Pass() {
			Console.WriteLine("hello from the test");
			Trace.WriteLine("traced");
		}

		public void Fail() {
			throw new InvalidOperationException("boom");
		}

		public void PrintSetting() {
			// Prints an empty line when the runner's config has no greeting key.
			Console.WriteLine(ConfigurationManager.AppSettings["greeting"]);
		}

		/// <summary>
		/// Being static, it is invoked with no instance created; its 60 seconds outlast the Abort
		/// test's waiting.
		/// </summary>
		public static void Sleep() {
			Thread.Sleep(60000);
		}

		public void MuchOutputThenFail() {
			Console.Write(new string('x', 100000));
			throw new InvalidOperationException("after much output");
		}
	}

	// One member of each kind that XML documentation names.
	public class Members : IDisposable
	{
		public class Nested {}

		public class Generic<T> { public void Take(T value) {} }

		public int Field;

		public event EventHandler Changed { add {} remove {} }

		public Members() {}

		public Members(string name) {}

		public int this[int index] { get { return index; } }

		public void Add(int value) {}

		public void Add(string value) {}

		public void Fill(ref int count, string[] names, int[,] grid) {}

		void IDisposable.Dispose() {}

		public static implicit operator Members(int value) { return null; }
	}
}
