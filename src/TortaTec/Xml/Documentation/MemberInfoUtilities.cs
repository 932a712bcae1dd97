using System;
using System.Reflection;

// NOTE: Yes, this class is a bit of a mess, but it's pretty hard to improve, since we want
// to support all the features that a compiler can supporter.

namespace TortaTec.Xml.Documentation {

	# region MemberInfoUtilities class

	/// <summary>
	/// Builds XML documentation names for reflection members and resolves them back.
	/// </summary>
	public sealed class MemberInfoUtilities {

		// Can't instantiate me
		private MemberInfoUtilities(){
		}

       #region Get name for member

        /// <summary>
        /// Gets the name for an XML member
        /// </summary>
        /// <param name="member">The member</param>
        /// <returns>The XML name for this member</returns>
        public static string GetNameForMember(MemberInfo member) {
		
            // Find type code
            char typeCode = getMemberPrefix(member);
		
            // Find the full name (without prefix)
            string memberName = getMemberFullName(member);

            // Join
            return typeCode + ":" + memberName;

        }

        /// <summary>
        /// Get the character for the suitable member type
        /// </summary>
        /// <param name="member">Member</param>
        /// <returns>a char</returns>
        private static char getMemberPrefix(MemberInfo member) {
            // Constructors are MethodBase too, so they get 'M' like methods. A member of any other
            // kind throws rather than producing a name.
            if (member is MethodBase) return 'M';
            if (member is PropertyInfo) return 'P';
            if (member is EventInfo) return 'E';
            if (member is FieldInfo) return 'F';
            if (member is Type) return 'T';
            throw new ApplicationException("Unknown member type " + member.GetType().FullName);
        }

        /// <summary>
        /// Gets the full name for a member (without the member prefix)
        /// </summary>
        /// <param name="member">Member</param>
        /// <returns>A string, the full name.</returns>
        private static string getMemberFullName(MemberInfo member){
		
            // Special case types
            if (member is Type) {
                // Types carry no member part; the whole identifier is the nested-type-flattened
                // full name.
                return getTypeFullName((Type)member);
            }
            // Special case methods
            else if (member is MethodBase) {
                MethodBase method = (MethodBase)member;
				
                // Start with the full name of the declaring type
                string fullName;
                // Global methods have no reflected type; "<Module>" stands in for it, and
                // FindMemberInfo recognises that same string to search the module's methods.
                if (method.ReflectedType == null) fullName = "<Module>";
                else fullName = getTypeFullName(method.ReflectedType);
				
                // Append the method name and parameter type list
                fullName += "." + getMemberName(method) + getParameters(method.GetParameters());
				
                // Check to see if the memeber is a cast operator
                if (method is MethodInfo) {
                    MethodInfo methodInfo = (MethodInfo)method;
                    // Conversion operators differ only by return type, so the return type is
                    // appended after '~' to keep overloads apart, e.g.
                    // "M:A.op_Implicit(System.Int32)~A".
                    if (isCast(methodInfo)) fullName += '~' + getTypeFullName(methodInfo.ReturnType);
                }

                return fullName;
            }
            // Special case properties
            else if (member is PropertyInfo) {
                // Indexers differ only by their index parameters, so these are appended just as
                // for methods; an ordinary property has none and gets no brackets.
                PropertyInfo property = (PropertyInfo)member;
				
                // Start with the full name of the declaring type
                // We can assume that a property is inside a type
                string fullName = getTypeFullName(property.ReflectedType) + ".";
				
                // Append the method name and parameter type list
                fullName += getMemberName(property) + getParameters(property.GetIndexParameters());
				
                return fullName;
            }
            // Normal members
            else {
                // Fields and events have no parameter list, so the name ends at the member name.
                return getTypeFullName(member.ReflectedType) + "." + getMemberName(member);
            }
		
        }

        /// <summary>
        /// Returns true if this is a cast method which has no other names. These are
        /// always called op_ImplicitN and op_ExplicitN.
        /// </summary>
        private static bool isCast(MethodInfo method) {
            // Only the two conversion operator names qualify; IsSpecialName keeps an ordinary
            // method that happens to share the name from getting a '~' suffix.
            return method.IsSpecialName && (method.Name == "op_Explicit" || method.Name == "op_Implicit");
        }
	
        /// <summary>
        /// Replaces the dots in the member name with hashes. Should always use this method to retrieve
        /// the name of a member, since Type.GetMember will not work if there are hashes.
        /// </summary>
        /// <param name="member">Member</param>
        /// <returns>Cleaned name</returns>
        private static string getMemberName(MemberInfo member) {
            // Names containing dots, such as explicit interface implementations, would otherwise
            // be cut at the wrong dot when parsed. ParseXmlName turns '#' back into '.'.
            return member.Name.Replace('.', '#');
        }

        /// <summary>
        /// Gets a full parameter string, given a list of parameters.
        /// </summary>
        /// <param name="parameters">Parameter array.</param>
        /// <returns>Args.</returns>
        private static string getParameters(ParameterInfo[] parameters){
            // An empty list yields an empty string, not "()", so a parameterless method ends at
            // its name.
            string parameterString = string.Empty;
			
            // Append all the types in a comma seperated list, inside brackets.
            foreach (ParameterInfo param in parameters) {

                // If this is the first param, use '('
                if (parameterString == string.Empty) parameterString += "(";
                // Otherwise append ','
                else parameterString += ",";

                // Append this param type name
                parameterString += getTypeFullName(param.ParameterType);
            }
				
            // Add the closing ')' if there were any args
            if (parameterString != string.Empty) parameterString += ")";
				
            return parameterString;
        }

        /// <summary>
        /// Gets a fully qualified name for a type. Type.FullName doesn't work here,
        /// because it always uses '.' as the nesting seperator, and the .Net
        /// Framework uses '+', according to the documentation.
        /// </summary>
        /// <param name="type">The type to use</param>
        /// <returns>A string</returns>
        private static string getTypeFullName(Type type){
            // Nested types become dot-separated, and by-ref parameter types end in '@' instead of
            // '&'. Array types are built by recursing on the element type. A generic parameter has
            // no FullName: it is named by its position, "`0" on a type and "``0" on a method.
            if (type.IsGenericParameter) return (type.DeclaringMethod != null ? "``" : "`") + type.GenericParameterPosition;
            if(!type.IsArray) {
                // We need to change the & into @, because that's what Microsoft do.
                return type.FullName.Replace('+','.').Replace('&','@');
            }

            // Find name of element type
            string typeName = getTypeFullName(type.GetElementType());
		
            // Append [, since this is an array
            typeName += '[';
		
            // Get number of dimensions
            int dimensionCount = type.GetArrayRank();

            // A one-dimensional array stays "[]". For rank 2 the loop gives "[0:,0:]": each
            // dimension gets a "0:" lower bound, with a comma before every one but the first.
            if (dimensionCount > 1) {
                // There will always be N-1 dimensions, so append this many commas
                for (int i=0; i<dimensionCount; i++) {
                    if (!typeName.EndsWith("[")) typeName += ',';
                    // We also need to include the bounds for the dimension
                    typeName += 0;
                    typeName += ':';
                }
            }
			
            // Append trailing ]
            typeName += ']';
			
            return typeName;
        }

        #endregion

        #region Find member info from XML name

        /// <summary>
        /// Find the MemberInfo type for an XML name
        ///
        /// This works because we know the format that XML names will have, our
        /// BuildXmlName methods must always produce XML names which can be resolved
        /// by this method.
        /// </summary>
        /// <param name="assembly">The Assembly to use</param>
        /// <param name="xmlName">The XML name</param>
        /// <returns></returns>
        public static MemberInfo FindMemberInfo(Assembly assembly, string xmlName){
		
            // ParseXmlName sets only the parts it finds, so anything it skips stays null.
            string typeName = null;
            string memberName = null;
            string[] parameters = null;
            string returnType = null;

            // Split the XML name into bits we can work with
            char typeCode = XmlDocumentationUtilities.ParseXmlName(xmlName, ref typeName, ref memberName, ref parameters, ref returnType);
		
            switch (typeCode) {
                case 'N':
                    // No member info for these ones
                    throw new ApplicationException("No MemberInfo for Namespace ('" + xmlName + "') type code");
                case '!':
                    // Unresolvable links have no member info either
                    throw new ApplicationException("No MemberInfo for Error ('" + xmlName + "') type code");
                case 'T':
                    // Look it up using the complete type name
                    Type type = FindType(assembly, typeName);
                    // The "<Module>" check comes after the lookup and wins even when the lookup
                    // fails, so a module name reports that it has no member info instead of a
                    // missing type.
                    if (IsModuleSpecialName(typeName)) throw new ApplicationException("No MemberInfo for Module ('" + xmlName + "')");
                    if (type == null) throw new ApplicationException("Couldn't find type with name '" + typeName + "'");
                    return type;
                default:
                    MemberInfo[] memberInfos;

                    if (IsModuleSpecialName(typeName)) {
                        // Only the first module is searched for global methods.
                        Module module = assembly.GetModules()[0];
                        memberInfos = module.GetMethods();
                    }
                    else {
                    // Find possible declaring type. Note that it can't be a
                    // namespaces because namespaces are skipped. If we can't
                    // find the type, then it mustn't exist and so we throw.
                    Type declaringType = FindType(assembly, typeName);
                    // FindType has already tried every nesting split before this throws.
                    if (declaringType == null) throw new ApplicationException("Couldn't find declaring type with name '" + typeName + "'");

                    // Build a list of possible member infos. We ask .Net for these
                    // for maximum performance.
                    memberInfos = FindPossibleMembers(declaringType, typeCode, memberName);
                    }

                    // We can now find the member exactly by using the GetNameForMember
                    // method to create an XML name for each one and comparing, bah.
                    foreach (MemberInfo candidate in memberInfos) {
                        // The candidates are only a first cut by name, so overloads are told apart
                        // by rebuilding each name and requiring an exact string match.
                        string candidateName = GetNameForMember(candidate);
                        if (candidateName == xmlName) return candidate;
                    }

                    throw new ApplicationException("Couldn't find member with name '" + memberName + "' and XML name '" + xmlName + "'");
            }
        }

        /// <summary>
        /// Find a list of candidate members for an XML member name
        /// </summary>
        /// <param name="declaringType">The declaring type</param>
        /// <param name="typeCode">The member type code</param>
        /// <param name="fullMemberName">The full name of the member</param>
        /// <returns>An array of MemberInfos</returns>
        private static MemberInfo[] FindPossibleMembers(Type declaringType, char typeCode, string fullMemberName) {
            // Use this binding flags to get all members
            BindingFlags actualBindingFlags =  BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
            MemberTypes actualMemberTypes = getMemberTypes(typeCode);
            // The search starts at index 1. A name with no further dot can be looked up directly;
            // one with a dot after the first character has to be matched against every declared
            // member. A name of length 0 throws here.
            if (fullMemberName.IndexOf('.', 1) == -1) {
                // When getMembers accepts an empty string, it is
                // (maybe) acting as a rough wildcard, which will produce member
                // info's which cause getNameForMember to fail. It is also liable
                // to return too many candidates, slowing down our operation.
                return declaringType.GetMember(fullMemberName, actualMemberTypes, actualBindingFlags);
            }
            // Pull back all members for the Type so we do an exact search
            // This is because we can't guarantee that the the memberName is correct.
            return declaringType.GetMembers(actualBindingFlags);
        }

        /// <summary>
        /// Gets the member types for a type prefix
        /// </summary>
        /// <param name="typeCode">The type prefix</param>
        /// <returns>A MemberType</returns>
        private static MemberTypes getMemberTypes(char typeCode) {
		
            switch (typeCode) {
                case 'N':
                    throw new ApplicationException("No MemberTypes for Namespace ('N') type code");
                case '!':
                    throw new ApplicationException("No MemberTypes for Error ('!') type code");
                case 'T':
                    // Type codes never reach this in FindMemberInfo, which handles 'T' itself.
                    return MemberTypes.TypeInfo | MemberTypes.NestedType;
                case 'P':
                    return MemberTypes.Property;
                case 'M':
                    // Constructors use 'M' as well, so both kinds have to be searched.
                    return MemberTypes.Constructor | MemberTypes.Method;
                case 'F':
                    return MemberTypes.Field;
                case 'E':
                    return MemberTypes.Event;
                default:
                    throw new ApplicationException("Unknown type code '" + typeCode + "'");
            }
        }

        /// <summary>
        /// Return true if this this is a global module
        /// </summary>
        /// <param name="typeName">The type name</param>
        /// <returns>true if the type is the <Module> name</returns>
        private static bool IsModuleSpecialName(string typeName) {
            return typeName == "<Module>";
        }

        #endregion

        #region	FindType		

        /// <summary>
        /// Find Type for its name. It handles nested types.
        /// </summary>
        /// <param name="assembly">Assembly</param>
        /// <param name="typeName">Type name</param>
        /// <returns>Type object, or null if it cannot be found.</returns>
        public static Type FindType(Assembly assembly, string typeName) {
            // Each pass turns the last remaining '.' into '+', e.g. "A.B.C" then "A.B+C" then
            // "A+B+C", until the type loads or no dot is left.
            while(true) {
                // Look for type
                Type type = assembly.GetType(typeName);
			
                // We've found the type
                if (type != null) return type;
			
                // Not found, so it might be a nested class. In this case, the typeName could be
                // ...Class.NestedClass. In reality, though, it is ...Class+NestedClass. Since
                // we don't know how many of the . are actually a +, we have to try to see
                // if it exists each time.
                int index = typeName.LastIndexOf('.');
			
                // We failed to find the type
                if (index == -1) return null;
			
                // Replace last dot with a plus, then try again
                typeName = typeName.Substring(0, index) + "+" + typeName.Substring(index+1);
            }
        }

        #endregion

    }

    #endregion

}
