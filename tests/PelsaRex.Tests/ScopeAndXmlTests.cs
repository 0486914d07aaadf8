/*
 * Checks two helpers: LoggerScopeProvider's stack of scopes, and the GetXPathNameSpace extension
 * on both XmlDocument and XPathDocument.
 */
using System.Xml;
using System.Xml.XPath;
using PelsaRex.LibX.Console.Logging;
using PelsaRex.LibX.Core.Xml;

namespace PelsaRex.Tests;

public class ScopeAndXmlTests
{
    [Fact]
    public void LoggerScopeProvider_PopsInOrder_IgnoresOutOfOrderDispose()
    {
        var scopes = new LoggerScopeProvider();
        var outer = scopes.Push("outer");
        var inner = scopes.Push("inner");
        Assert.Equal(["inner", "outer"], scopes.GetScopes());

        // Disposing outer while inner is still on top changes nothing; the second dispose of
        // outer, after inner is gone, is the one that pops it.
        outer.Dispose();
        Assert.Equal(["inner", "outer"], scopes.GetScopes());
        inner.Dispose();
        Assert.Equal(["outer"], scopes.GetScopes());
        outer.Dispose();
        Assert.Empty(scopes.GetScopes());
    }

    /// <summary>
    /// The elements are in a default namespace with no prefix, and XPath 1.0 cannot match such
    /// elements without a prefix, so the helper must register one.
    /// </summary>
    const string Xml = "<root xmlns='urn:books'><book>A</book></root>";

    [Fact]
    public void GetXPathNameSpace_RegistersTheSchemaUnderDef_OnBothDocumentKinds()
    {
        var document = new XmlDocument();
        document.LoadXml(Xml);
        // For a namespace that is not predefined, it returns false and assigns "_def"; for the xml
        // namespace it returns true with the prefix "xml".
        Assert.False(document.GetXPathNameSpace("urn:books", out var manager, out var prefix));
        Assert.Equal("_def", prefix);
        Assert.Equal("A", document.SelectSingleNode("/_def:root/_def:book", manager)!.InnerText);
        Assert.True(document.GetXPathNameSpace("http://www.w3.org/XML/1998/namespace", out _, out prefix));
        Assert.Equal("xml", prefix);

        var navigator = new XPathDocument(new StringReader(Xml)).GetXPathNameSpace("urn:books", out manager, out prefix);
        Assert.Equal("A", navigator.SelectSingleNode($"/{prefix}:root/{prefix}:book", manager)!.Value);
    }
}
