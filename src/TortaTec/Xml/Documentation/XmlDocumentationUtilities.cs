using System;
using System.Xml;
using System.Xml.XPath;
using System.Text.RegularExpressions;

namespace TortaTec.Xml.Documentation {
  /// <summary>
  /// Builds and parses XML documentation names.
  /// </summary>
  public class XmlDocumentationUtilities {

    // Can't instantiate me
    private XmlDocumentationUtilities() {}

    #region BuildXmlName

    /// <summary>
	/// Builds an XML name
	/// </summary>
	/// <param name="typeCode">The type prefix</param>
	/// <param name="typeName">The type name</param>
	/// <param name="memberName">The member name</param>
	/// <param name="parameters">The parameters</param>
	/// <param name="returnType">The return type</param>
	/// <returns>A string</returns>
	public static string BuildXmlName(char typeCode, string typeName, string memberName, string[] parameters, string returnType){
	
		// The prefix
		string xmlName = typeCode + ":" + typeName;
	
		// Append the member name, if there was one
		if (memberName != null) xmlName += "." + memberName.Replace('.', '#');
	
        // Append parameters if there were any
		if (parameters != null){
			// Begin parameter list
			xmlName += "(";

			// Append parameters
			foreach (string parameter in parameters) {
				// The first parameter follows "(" directly; later ones are comma-separated. An
				// empty array gives "()", whereas a null array gives no brackets at all.
				if (!xmlName.EndsWith("(")) xmlName += ',';
				xmlName += parameter;
			}
			
			// End parameter list
			xmlName += ")";
		}

		// Append return type
		if (returnType != null) xmlName += '~' + returnType;

		return xmlName;
	}

    #endregion

    #region ParseXmlName

    /// <summary>
	/// Parses and OV XML name into its constituent parts. The typeName is
	/// fully qualified.
	/// </summary>
	/// <param name="xmlName">The OV XML name to parse</param>
	/// <param name="typeName">The type name is returned here</param>
	/// <param name="memberName">The member's name is returned here</param>
	/// <param name="parameters">The parameters are returned here</param>
	/// <param name="returnType">The return type is returned here</param>
	/// <returns>A char, the type prefix</returns>
	public static char ParseXmlName(string xmlName, ref string typeName, ref string memberName, ref string[] parameters, ref string returnType){

        // Figure out what the XML type prefix is
		char typeCode = xmlName[0];
		
		// The remainder of the string
		string remainder = xmlName.Substring(2);
			
        // Take different actions for different properties
		switch (typeCode) {
            // Namespace names leave every out parameter untouched.
            case 'N':
                // Nothing to split for a namespace
                break;
            case 'T':
                // All remainder is the type name
                typeName = remainder;
                break;
            default:
                // Split remainder into many parts

                // Find parameter list
                int lastLeftBracket = remainder.LastIndexOf('(');
                // The last pair of brackets is used, so nested brackets inside parameter types do
                // not cut the list short.
                int lastRightBracket = remainder.LastIndexOf(')');

                // Grab parameters
                if (lastLeftBracket != -1 && lastRightBracket != -1){
                    string paramString = remainder.Substring(lastLeftBracket + 1, (lastRightBracket - lastLeftBracket) - 1);
                    // Split only at commas outside square brackets and braces, so multidimensional
                    // array bounds like "[0:,0:]" and generic arguments like "{System.String,System.Int32}"
                    // stay in one entry: the rest of the string after such a comma must be balanced.
                    parameters = Regex.Split(paramString, @",(?=(?:[^\[\]{}]|(?<open>[\[{])|(?<-open>[\]}]))*(?(open)(?!))$)");
                } else {
                    // There is no parameter list
                    lastLeftBracket = remainder.Length;
                }

                // Find return type (cast operators)
                int lastTilda = remainder.LastIndexOf('~');
                // The '~' comes after ')', so cutting at the bracket position below also drops the
                // return type.
                if (lastTilda != -1) returnType = remainder.Substring(lastTilda + 1);

                // Trim both now
                remainder = remainder.Substring(0, lastLeftBracket);
			
                // Find the last dot, that's the end of the name
                int lastDot = remainder.LastIndexOf('.');
			
                // The member's name
                memberName = remainder.Substring(lastDot + 1, lastLeftBracket - lastDot - 1);
                // Use the fake dots, if there are any.
                memberName = memberName.Replace('#', '.');

                // Whatever is left is the type name
                typeName = remainder.Substring(0, lastDot);

                break;
		}

		return typeCode;
	}

    #endregion

  }

}
