using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace GaldeZa.Bpe.Sefaz.BPeRecepcaoTM
{
    [GeneratedCode("System.Web.Services", "4.8.9221.0")]
    [DebuggerStepThrough()]
    [DesignerCategory("code")]
    [WebServiceBinding(Name = "BPeRecepcaoTMSoap12", Namespace = "http://www.portalfiscal.inf.br/bpe/wsdl/BPeRecepcaoTM")]
    public class BPeRecepcaoTM : SoapHttpClientProtocol
    {
        private System.Threading.SendOrPostCallback bpeRecepcaoTMOperationCompleted;

        private bool useDefaultCredentialsSetExplicitly;

        public BPeRecepcaoTM()
        {
            SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
            Url = GaldeZa.Bpe.Sefaz.Properties.Settings.Default.GaldeZa_Bpe_Sefaz_BPeRecepcaoTM_BPeRecepcaoTM;
            if (IsLocalFileSystemWebService(Url))
            {
                UseDefaultCredentials = true;
                useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
                useDefaultCredentialsSetExplicitly = true;
            }
        }

        public new string Url
        {
            get
            {
                return base.Url;
            }
            set
            {
                if ((IsLocalFileSystemWebService(base.Url) && !useDefaultCredentialsSetExplicitly) && !IsLocalFileSystemWebService(value))
                {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials
        {
            get
            {
                return base.UseDefaultCredentials;
            }
            set
            {
                base.UseDefaultCredentials = value;
                useDefaultCredentialsSetExplicitly = true;
            }
        }

        public event bpeRecepcaoTMCompletedEventHandler bpeRecepcaoTMCompleted;

        [SoapDocumentMethod("http://www.portalfiscal.inf.br/bpe/wsdl/BPeRecepcaoTM/bpeRecepcaoTM", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("bpeResultMsg", Namespace = "http://www.portalfiscal.inf.br/bpe/wsdl/BPeRecepcaoTM", IsNullable = true)]
        public System.Xml.XmlNode bpeRecepcaoTM([System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.portalfiscal.inf.br/bpe/wsdl/BPeRecepcaoTM")] string bpeDadosMsg)
        {
            object[] results = this.Invoke("bpeRecepcaoTM", new object[] {
                    bpeDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }

        public void bpeRecepcaoTMAsync(string bpeDadosMsg)
        {
            this.bpeRecepcaoTMAsync(bpeDadosMsg, null);
        }

        public void bpeRecepcaoTMAsync(string bpeDadosMsg, object userState)
        {
            if ((this.bpeRecepcaoTMOperationCompleted == null))
            {
                this.bpeRecepcaoTMOperationCompleted = new System.Threading.SendOrPostCallback(this.OnbpeRecepcaoTMOperationCompleted);
            }
            this.InvokeAsync("bpeRecepcaoTM", new object[] {
                    bpeDadosMsg}, this.bpeRecepcaoTMOperationCompleted, userState);
        }

        private void OnbpeRecepcaoTMOperationCompleted(object arg)
        {
            if ((this.bpeRecepcaoTMCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.bpeRecepcaoTMCompleted(this, new bpeRecepcaoTMCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public new void CancelAsync(object userState)
        {
            base.CancelAsync(userState);
        }

        private bool IsLocalFileSystemWebService(string url)
        {
            if (((url == null)
                        || (url == string.Empty)))
            {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024)
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0)))
            {
                return true;
            }
            return false;
        }
    }
}
