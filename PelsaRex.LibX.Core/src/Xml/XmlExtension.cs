using System.Xml;
using System.Xml.XPath;

namespace PelsaRex.LibX.Core.Xml;

public static class XmlExtension
{
	/// <summary>
	/// Get the XPath namespace manager of the specified XML document for the given schema URI.
	/// </summary>
	/// <param name="xmlDoc">The XML document to retrieve the namespace manager from.</param>
	/// <param name="schemaUri">The schema URI to look up the namespace prefix for.</param>
	/// <param name="nsMgr">The namespace manager for the XML document.</param>
	/// <param name="namespacePrefix">The namespace prefix associated with the schema URI.</param>
	/// <returns>True if the namespace prefix was found, otherwise False.</returns>
	public static bool GetXPathNameSpace(this XmlDocument xmlDoc, string schemaUri, out XmlNamespaceManager nsMgr, out string namespacePrefix)
	{
		// The manager is built fresh, so it knows only the standard xml and xmlns prefixes, not
		// the prefixes declared in the document.
		nsMgr = new XmlNamespaceManager(xmlDoc.NameTable);
		var prefix = nsMgr.LookupPrefix(schemaUri);

		bool found = true;

		if (prefix == null)
		{
			// The URI is registered under the fixed prefix "_def", and false reports that this
			// fallback was used.
			prefix = "_def";
			nsMgr.AddNamespace(prefix, schemaUri);
			found = false;
		}

		namespacePrefix = prefix;
		return found;

	}

	/// <summary>
	/// Gets the XPath namespace for a given XML document, schema URI, and returns the corresponding namespace manager and prefix.
	/// </summary>
	/// <param name="xmlDoc">The XPath document to retrieve the namespace from.</param>
	/// <param name="schemaUri">The schema URI to look up the namespace prefix for.</param>
	/// <param name="nsMgr">The XML namespace manager that contains the namespace information.</param>
	/// <param name="namespacePrefix">The namespace prefix associated with the schema URI.</param>
	/// <returns>The XPath navigator for the XML document.</returns>
	public static XPathNavigator GetXPathNameSpace(this XPathDocument xmlDoc, string schemaUri, out XmlNamespaceManager nsMgr, out string namespacePrefix)
	{
		var nav = xmlDoc.CreateNavigator();
		nsMgr = new XmlNamespaceManager(nav.NameTable);
		var prefix = nsMgr.LookupPrefix(schemaUri);

		if (prefix == null)
		{
			// Same fallback as the XmlDocument overload, but this overload does not report whether
			// it was used.
			prefix = "_def";
			nsMgr.AddNamespace(prefix, schemaUri);
		}

		namespacePrefix = prefix;
		return nav;

	}

}
