/*
 * Declares NotaFiscalImpressao and the IImpressaoDanfeBpe interface, neither with members.
 */
namespace GaldeZa.Dominio.Bpe.Impressoes
{
    public class NotaFiscalImpressao
    {
    }

    public interface IImpressaoDanfeBpe
    {
    }
}
