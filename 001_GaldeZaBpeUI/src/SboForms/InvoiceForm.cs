using Nampula.UI;

namespace GaldeZa.Bpe.UI.SboForms
{
    /// <summary>
    /// Watches SAP's A/R invoice form (form type 133).
    /// </summary>
    public class InvoiceForm : SystemForm
    {
        public override string FormType => "133";
    }
}
