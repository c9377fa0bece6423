/*
 * Gives the memberless interface IImpressaoDanfeBpe its concrete class.
 */
namespace GaldeZa.Bpe.Sefaz.Danfe
{
    using GaldeZa.Dominio.Bpe.Impressoes;

    public class ImpressaoDanfeBpe : IImpressaoDanfeBpe
    {
    }
}
