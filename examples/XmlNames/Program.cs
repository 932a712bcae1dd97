/*
 * Prints, for each XML documentation name given after the assembly path, the parts ParseXmlName
 * splits it into, the name BuildXmlName makes again from those parts, the member FindMemberInfo
 * resolves it to, and the name GetNameForMember gives that member back. Comparing the lines shows
 * whether parsing and building round-trip and whether lookup and naming agree.
 */
using System;
using System.Reflection;
using TortaTec.PEToolkit;
using TortaTec.Xml.Documentation;

namespace XmlNames
{
	/// <summary>
	/// XmlNames &lt;assembly&gt; &lt;xml name&gt;...: takes each XML documentation name apart,
	/// builds it again and resolves it in the assembly.
	/// </summary>
	class Program
	{
		static int Main(string[] args) {
			if (args.Length < 1) {
				Console.Error.WriteLine("usage: XmlNames <assembly> <xml name>...");
				return 1;
			}
			// Is32Bit reads the image headers straight from the file; a file that isn't a PE image
			// throws BadImageFormatException, which nothing here catches.
			Console.WriteLine("{0}: 32-bit: {1}", args[0], ImageUtilities.Is32Bit(args[0]));
			Assembly assembly = Assembly.LoadFrom(args[0]);

			for (int i = 1; i < args.Length; i++) {
				string typeName = null, memberName = null, returnType = null;
				string[] parameters = null;
				char typeCode = XmlDocumentationUtilities.ParseXmlName(args[i], ref typeName, ref memberName, ref parameters, ref returnType);

				Console.WriteLine(args[i]);
				// A null parameter array prints an empty column, which keeps it apart from an
				// empty list printed as "()".
				Console.WriteLine("  parts:    {0} | {1} | {2} | {3} | {4}", typeCode, typeName, memberName, parameters == null ? null : "(" + string.Join(", ", parameters) + ")", returnType);
				Console.WriteLine("  built:    {0}", XmlDocumentationUtilities.BuildXmlName(typeCode, typeName, memberName, parameters, returnType));
				try {
					MemberInfo member = MemberInfoUtilities.FindMemberInfo(assembly, args[i]);
					Console.WriteLine("  member:   {0} {1}", member.MemberType, member);
					Console.WriteLine("  its name: {0}", MemberInfoUtilities.GetNameForMember(member));
				}
				catch (ApplicationException e) {
					Console.WriteLine("  not found: {0}", e.Message);
				}
			}
			return 0;
		}
	}
}
