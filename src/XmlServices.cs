/*
 * Finds and edits elements of a loaded XmlDocument by nesting: a parent tag, a descendant tag
 * under it, and often a match on that element's "name" attribute. Each setter changes only the
 * first element that qualifies and returns whether one was found, while the getters return an
 * attribute value or null when no element matches. LoadXMLDoc loads a file and, when asked,
 * repairs "invalid character" errors by writing a space over the reported character and loading
 * again, until the load succeeds or a repair can't be made. ReplaceSpecialChars takes its scratch
 * copy from IOServices.GetTempFileName and rewrites the original file in place.
 */
using System;
using System.IO;
using System.Xml;

namespace ObraRo
{
	/// <summary>
    /// Summary description for XmlServices.
    /// </summary>
    public class XmlServices
    {
	    public static bool SetInnerXml(XmlDocument doc, string parentElement, string elementName, string name, string value)
	    {
		    string attribute = null;
		    foreach(XmlElement parentNode in doc.GetElementsByTagName(parentElement))
		    {
			    foreach(XmlElement node in parentNode.GetElementsByTagName(elementName))
			    {
				    // XmlElement.GetAttribute gives an empty string when "name" is absent; the
				    // match is exact and case-sensitive.
				    attribute = node.GetAttribute("name");
				    if (attribute != null && attribute == name)
				    {
					    // InnerXml parses value as markup and replaces all existing children, so
					    // value must be a well-formed fragment or the assignment throws.
					    node.InnerXml = value;
					    return true;
				    }
			    }
		    }
		    return false;
	    }

	    public static bool SetAttribute(XmlDocument doc, string parentElement, string elementName, string name, string value)
	    {
		    foreach(XmlElement parentNode in doc.GetElementsByTagName(parentElement))
		    {
			    foreach(XmlElement node in parentNode.GetElementsByTagName(elementName))
			    {
				    // Applies to the first element under the first parent that has one, whatever
				    // its attributes; an existing attribute of that name is overwritten.
				    node.SetAttribute(name, value);
				    return true;
			    }
		    }
		    return false;
	    }


	    public static bool SetAttribute(XmlDocument doc, string parentElement, string elementName, string attributeName, string attributeValue, string name, string value)
	    {
		    foreach(XmlElement parentNode in doc.GetElementsByTagName(parentElement))
		    {
			    foreach(XmlElement node in parentNode.GetElementsByTagName(elementName))
			    {
				    // A missing attributeName reads as an empty string, so an empty attributeValue
				    // also matches elements that lack the attribute.
				    if (node.GetAttribute(attributeName) == attributeValue)
				    {
					    node.SetAttribute(name, value);
					    return true;
				    }
			    }
		    }
		    return false;
	    }

	    public static string GetAttribute(XmlDocument doc, string parentElement, string elementName, string name, string attributeName)
	    {
		    string attribute = null;
		    string nameValue = null;
		    foreach(XmlElement parentNode in doc.GetElementsByTagName(parentElement))
		    {
			    foreach(XmlElement node in parentNode.GetElementsByTagName(elementName))
			    {
				    nameValue = node.GetAttribute("name");
				    if (nameValue != null && nameValue == name)
				    {
					    // A matching element without attributeName gives an empty string, not
					    // null.
					    attribute = node.GetAttribute(attributeName);
					    if (attribute != null)
					    {
						    break;
					    }
				    }
			    }
		    }
		    return attribute;
	    }

	    public static string GetAttribute(XmlDocument doc, string parentElement, string elementName, string attributeName)
	    {
		    string attribute = null;
		    foreach(XmlElement parentNode in doc.GetElementsByTagName(parentElement))
		    {
			    foreach(XmlElement node in parentNode.GetElementsByTagName(elementName))
			    {
				    // The value comes from the first element under each parent, and an absent
				    // attribute reads as an empty string.
				    attribute = node.GetAttribute(attributeName);
				    if (attribute != null)
				    {
					    break;
				    }
			    }
		    }
		    return attribute;
	    }

	    public static string GetAttribute(XmlDocument doc, string elementName, string attributeName)
	    {
		    string attribute = null;
		    foreach(XmlElement node in doc.GetElementsByTagName(elementName))
		    {
			    // Searches the whole document for elementName, with no parent to narrow it.
			    attribute = node.GetAttribute(attributeName);
			    if (attribute != null)
			    {
				    break;
			    }
		    }
		    return attribute;
	    }

	    //The XML document may contain invalid characters.
	    //We will try to fix this problem by replacing the invalid character
	    //with a space
	    public static Exception LoadXMLDoc(string filename, bool replaceSpecialChars, ref XmlDocument doc)
	    {
		    // Each pass repairs at most one character, so a file with three bad characters is
		    // loaded four times before it succeeds.
		    while(true)
		    {
			    try
			    {
				    // true lets the reader detect the encoding from a byte-order mark.
				    using (TextReader reader = new StreamReader(filename, true))
				    {
					    // With no resolver, Load does not fetch external DTDs or entities.
					    doc.XmlResolver = null;
					    doc.Load(reader);
				    }
				    return null;
			    }
			    catch(XmlException e)
			    {
				    // Only an XmlException with this message text is retried; any other
				    // XmlException is returned without being logged.
				    if (replaceSpecialChars && e.Message.Contains("invalid character"))
				    {
					    // The exception's LineNumber and LinePosition are 1-based and mark the
					    // offending character.
					    if (ReplaceSpecialChars(filename, e.LineNumber, e.LinePosition))
					    {
						    continue;
					    }
				    }
				    // A failed repair returns the load error too, since doc is not loaded.
				    return e;
			    }
			    catch (Exception e)
			    {
                    // Errors other than XML ones, such as a missing file, are logged and returned.
                    KSLLogging.Log(e);
				    return e;
			    }
		    }
	    }

	    /// <summary>
	    /// We will try to fix this problem by replacing the invalid character
	    /// with a space
	    /// </summary>
	    /// <param name="filename">name of the XML file</param>
	    /// <returns>true, if success</returns>
	    private static bool ReplaceSpecialChars(string filename, long lineNumber, int linePosition)
	    {
		    // XmlException reports 0 when the position is unknown, so no repair is tried.
		    if (lineNumber < 1 || linePosition < 1)
		    {
			    return false;
		    }
		    string line;
		    String space = " ";

		    String tempName = IOServices.GetTempFileName();
		    try
		    {
			    // The original is copied aside first, because the writer below truncates filename
			    // and rebuilds it from this copy.
			    System.IO.File.Copy(filename, tempName, true);
		    }
		    catch (Exception e)
		    {
                KSLLogging.Log(e);
			    IOServices.DeleteFileSafe(tempName);
			    return false;
		    }

		    System.IO.StreamReader reader = new System.IO.StreamReader(tempName);
		    // StreamWriter writes UTF-8 here, whatever encoding the source file had.
		    System.IO.StreamWriter writer = new System.IO.StreamWriter(filename);

		    writer.AutoFlush = true;

		    long i;
		    for(i = 0; i < lineNumber-1; i++)
		    {
			    writer.WriteLine(reader.ReadLine());
		    }

		    // read my bad line
		    line = reader.ReadLine();
		    // Puts a single space in place of the character at linePosition. For "ab?cd" at
		    // position 3 this gives "ab cd".
		    line = line.Substring(0, linePosition-1) + space + line.Substring(linePosition);
		    writer.WriteLine(line);

		    // The rest of the file is copied in one read, and WriteLine adds a line break at its
		    // end.
		    line = reader.ReadToEnd();
		    writer.WriteLine(line);      

		    reader.Close();
            reader = null;

		    writer.Flush();
		    writer.Close(); 
            writer = null;

		    // The scratch copy is removed only after both streams are closed.
		    IOServices.DeleteFileSafe(tempName);

		    return true;
	    }
    }
}
