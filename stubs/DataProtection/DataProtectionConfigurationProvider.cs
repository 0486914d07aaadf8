// Stand-in for Windows DPAPI: machine.config beside it registers this class under the name
// DataProtectionConfigurationProvider, where ConfigurationManager's own provider fails off Windows.
// ASP.NET Core data protection does the work; its keys stay on this machine, so a file encrypted here
// decrypts here.
using System.Collections.Specialized;
using System.Configuration;
using System.Xml;
using Microsoft.AspNetCore.DataProtection;

namespace DataProtectionStub;

public class DataProtectionConfigurationProvider : ProtectedConfigurationProvider
{
    private IDataProtector Protector = default!;

    public override void Initialize(string name, NameValueCollection config)
    {
        base.Initialize(name, config);
        Protector = DataProtectionProvider.Create(name).CreateProtector(nameof(ProtectedConfigurationProvider));
    }

    public override XmlNode Encrypt(XmlNode node)
    {
        var document = new XmlDocument { PreserveWhitespace = true };
        document.LoadXml("<EncryptedData><CipherData><CipherValue/></CipherData></EncryptedData>");
        document.SelectSingleNode("//CipherValue")!.InnerText = Protector.Protect(node.OuterXml);
        return document.DocumentElement!;
    }

    public override XmlNode Decrypt(XmlNode encryptedNode)
    {
        var cipher = encryptedNode.SelectSingleNode("CipherData/CipherValue")?.InnerText
            ?? throw new ConfigurationErrorsException("The encrypted section has no CipherData/CipherValue.");
        var document = new XmlDocument { PreserveWhitespace = true };
        document.LoadXml(Protector.Unprotect(cipher));
        return document.DocumentElement!;
    }
}
