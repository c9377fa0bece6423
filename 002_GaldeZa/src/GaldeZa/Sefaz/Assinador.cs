/*
 * Signs fiscal XML with an X.509 certificate, and binds the signer as one shared instance. Assinar
 * loads the text keeping its whitespace, so the digest covers the exact text that is returned. It
 * signs the first element with the given tag through its Id, appends the Signature to the first
 * element named raiz, and returns the whole document as text.
 */
namespace GaldeZa.Sefaz
{
    using System.Security.Cryptography.X509Certificates;
    using System.Security.Cryptography.Xml;
    using System.Xml;
    using Ninject.Modules;

    public interface IAssinador
    {
        string Assinar(X509Certificate2 certificado, string xml, string raiz, string noParaAssinar);
    }

    /// <summary>
    /// XML-DSig of the fiscal layouts: the node is referenced by its Id, enveloped, C14N, RSA-SHA1
    /// with SHA-1 digest, the certificate in X509Data; the Signature is appended to the root.
    /// </summary>
    public class AssinadorDeXml : IAssinador
    {
        public string Assinar(X509Certificate2 certificado, string xml, string raiz, string noParaAssinar)
        {
            var documento = new XmlDocument { PreserveWhitespace = true };
            documento.LoadXml(xml);
            // Only the first match is signed. If the tag is missing, the list gives null and the
            // next line fails at GetAttribute.
            var no = (XmlElement)documento.GetElementsByTagName(noParaAssinar)[0];

            // An element with Id "BPe123" gives the reference "#BPe123", which SignedXml resolves
            // by that Id attribute.
            var referencia = new Reference("#" + no.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            referencia.AddTransform(new XmlDsigC14NTransform());

            // A certificate loaded without its private key leaves SigningKey null, and
            // ComputeSignature then throws.
            var assinatura = new SignedXml(documento) { SigningKey = certificado.PrivateKey };
            assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            assinatura.AddReference(referencia);
            assinatura.KeyInfo = new KeyInfo();
            assinatura.KeyInfo.AddClause(new KeyInfoX509Data(certificado));
            assinatura.ComputeSignature();

            documento.GetElementsByTagName(raiz)[0].AppendChild(documento.ImportNode(assinatura.GetXml(), true));
            return documento.OuterXml;
        }
    }

    public interface IServicoDoCertificado
    {
    }

    public class ServicoDoCertificado : IServicoDoCertificado
    {
    }

    public class ModuloPadraoDaSefaz : NinjectModule
    {
        public override void Load()
        {
            Bind<IAssinador>().To<AssinadorDeXml>().InSingletonScope();
        }
    }
}
