/*
 * Checks the library helpers against the Members class and the built sample assemblies. Each
 * listed kind of XML documentation name must map to its MemberInfo and back, and parsing then
 * building must return the same string. Parameter splitting must respect nested commas, and names
 * with no member must raise ApplicationException with a telling message. Is32Bit must tell the two
 * sample images apart and reject a text file, and the add-in's assembly attributes must carry its
 * constants.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TortaTec.PEToolkit;
using TortaTec.Xml.Documentation;
using Xunit;

namespace Tests
{
	public class LibraryTests
	{
		/// <summary>
		/// Lookups search the assembly that holds Members, so the names below use the Tests
		/// namespace.
		/// </summary>
		static readonly Assembly Assembly = typeof(Members).Assembly;

		/// <summary>
		/// Turns ParseXmlName's ref parameters into out parameters; they are set to null first
		/// because ref arguments must be definitely assigned.
		/// </summary>
		static char Parse(string xmlName, out string typeName, out string memberName, out string[] parameters, out string returnType) {
			typeName = memberName = returnType = null;
			parameters = null;
			return XmlDocumentationUtilities.ParseXmlName(xmlName, ref typeName, ref memberName, ref parameters, ref returnType);
		}

		[Fact]
		public void XmlNames_NameResolveParseAndBuildEveryKindOfMember() {
			Type type = typeof(Members);
			// The members come from plain reflection, so naming and lookup are checked against an
			// independent source. The keys show the forms: "#ctor" for constructors, "@" for a ref
			// parameter, "[0:,0:]" for a two-dimensional array, "#" for the dots of an explicit
			// interface implementation, "~" before a conversion's return type, and a backtick
			// arity with "`0" for a generic type and its parameter.
			Dictionary<string, MemberInfo> members = new Dictionary<string, MemberInfo> {
				{"T:Tests.Members", type},
				{"T:Tests.Members.Nested", typeof(Members.Nested)},
				{"F:Tests.Members.Field", type.GetField("Field")},
				{"E:Tests.Members.Changed", type.GetEvent("Changed")},
				{"M:Tests.Members.#ctor", type.GetConstructor(Type.EmptyTypes)},
				{"M:Tests.Members.#ctor(System.String)", type.GetConstructor(new[] {typeof(string)})},
				{"P:Tests.Members.Item(System.Int32)", type.GetProperty("Item")},
				{"M:Tests.Members.Add(System.Int32)", type.GetMethod("Add", new[] {typeof(int)})},
				{"M:Tests.Members.Add(System.String)", type.GetMethod("Add", new[] {typeof(string)})},
				{"M:Tests.Members.Fill(System.Int32@,System.String[],System.Int32[0:,0:])", type.GetMethod("Fill")},
				{"M:Tests.Members.System#IDisposable#Dispose", type.GetMethod("System.IDisposable.Dispose", BindingFlags.NonPublic | BindingFlags.Instance)},
				{"M:Tests.Members.op_Implicit(System.Int32)~Tests.Members", type.GetMethod("op_Implicit")},
				{"M:Tests.Members.Generic`1.Take(`0)", typeof(Members.Generic<>).GetMethod("Take")},
			};

			foreach (KeyValuePair<string, MemberInfo> member in members) {
				Assert.Equal(member.Key, MemberInfoUtilities.GetNameForMember(member.Value));
				Assert.Equal(member.Value, MemberInfoUtilities.FindMemberInfo(Assembly, member.Key));

				string typeName, memberName, returnType;
				string[] parameters;
				char typeCode = Parse(member.Key, out typeName, out memberName, out parameters, out returnType);
				// The parts must build back the exact original string, including the return type
				// after "~".
				Assert.Equal(member.Key, XmlDocumentationUtilities.BuildXmlName(typeCode, typeName, memberName, parameters, returnType));
			}
			// FindType takes the bare type name, without a "T:" prefix, with a dot before the
			// nested type's name.
			Assert.Equal(typeof(Members.Nested), MemberInfoUtilities.FindType(Assembly, "Tests.Members.Nested"));
		}

		[Fact]
		public void ParseXmlName_KeepsArrayBoundsAndGenericArgumentsInOneParameter() {
			string typeName, memberName, returnType;
			string[] parameters;
			// Commas inside "[0:,0:]" and inside the braces of the generic arguments must not
			// split the list; only the two top-level commas do, which gives three parameters.
			Parse("M:NS.T.M(System.Int32[0:,0:],System.Collections.Generic.Dictionary{System.String,System.Int32[]},System.String)", out typeName, out memberName, out parameters, out returnType);

			Assert.Equal(new[] {"System.Int32[0:,0:]", "System.Collections.Generic.Dictionary{System.String,System.Int32[]}", "System.String"}, parameters);
		}

		[Fact]
		public void FindMemberInfo_RefusesNamesWithNoMember() {
			// Each case pairs a name with text expected in the exception message: namespace ("N:")
			// and error ("!:") names name no member, while an unknown type or member fails its
			// search.
			string[][] cases = {
				new[] {"N:Tests", "Namespace"},
				new[] {"!:Tests.Broken", "Error"},
				new[] {"T:Tests.Missing", "Couldn't find type"},
				new[] {"M:Tests.Members.Missing", "Couldn't find member"},
			};
			foreach (string[] c in cases) {
				Assert.Contains(c[1], Assert.Throws<ApplicationException>(() => MemberInfoUtilities.FindMemberInfo(Assembly, c[0])).Message);
			}
		}

		[Fact]
		public void Is32Bit_TellsAnyCpuFromX86AndRefusesOtherFiles() {
			// Both images are read from the build folder; Tests.dll must report false and
			// Samples32.dll true.
			Assert.False(ImageUtilities.Is32Bit(Path.Combine(RunnerTests.Folder, "Tests.dll")));
			Assert.True(ImageUtilities.Is32Bit(Path.Combine(RunnerTests.Folder, "Samples32.dll")));

			// The eight-byte text is shorter than the 0x40 bytes a DOS header needs, so Is32Bit
			// throws at its first check.
			string text = Path.GetTempFileName();
			File.WriteAllText(text, "no image");
			Assert.Throws<BadImageFormatException>(() => ImageUtilities.Is32Bit(text));
		}

		[Fact]
		public void AddinAssembly_CarriesItsIdentityConstants() {
			// Loading by name needs NUnitAddin to be resolvable from the test's folder.
			Assembly addin = Assembly.Load("NUnitAddin");
			Type constants = addin.GetType("NUnitAddin.NUnitAddinConstants");
			// GetRawConstantValue reads each const field's value from metadata, with no instance
			// needed.
			Func<string, object> constant = name => constants.GetField(name).GetRawConstantValue();

			Assert.Equal(constant("ASSEMBLY_TITLE"), addin.GetCustomAttribute<AssemblyTitleAttribute>().Title);
			Assert.Equal(constant("ASSEMBLY_DESCRIPTION"), addin.GetCustomAttribute<AssemblyDescriptionAttribute>().Description);
			Assert.Equal(constant("ASSEMBLY_COMPANY"), addin.GetCustomAttribute<AssemblyCompanyAttribute>().Company);
			Assert.Equal(constant("ASSEMBLY_PRODUCT"), addin.GetCustomAttribute<AssemblyProductAttribute>().Product);
			Assert.Equal(constant("ASSEMBLY_COPYRIGHT"), addin.GetCustomAttribute<AssemblyCopyrightAttribute>().Copyright);
		}
	}
}
