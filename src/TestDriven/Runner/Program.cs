using System;
using System.Diagnostics;
using System.Reflection;
using TortaTec.Xml.Documentation;

namespace TestDriven.Runner
{
	/// <summary>
	/// Runs one test in this process: Runner &lt;assembly path&gt; &lt;XML name of the test method&gt;.
	/// A test that ran writes its failure, if any, to stderr and exits 0; a test that couldn't be
	/// found exits 1.
	/// </summary>
	class Program
	{
		static int Main(string[] args) {
			// Trace output goes to stdout with the rest of the test's output
			Trace.Listeners.Add(new ConsoleTraceListener());

			MethodInfo method;
			try {
				Assembly assembly = Assembly.LoadFrom(args[0]);
				method = MemberInfoUtilities.FindMemberInfo(assembly, args[1]) as MethodInfo;
				if (method == null) throw new ApplicationException("'" + args[1] + "' is not a method");
			}
			catch (Exception e) {
				Console.Error.WriteLine(e.Message);
				return 1;
			}

			try {
				object instance = method.IsStatic ? null : Activator.CreateInstance(method.ReflectedType);
				method.Invoke(instance, null);
			}
			catch (Exception e) {
				// Report the test's own exception, not the reflection wrapper
				Console.Error.WriteLine(e is TargetInvocationException ? e.InnerException : e);
			}
			return 0;
		}
	}
}
