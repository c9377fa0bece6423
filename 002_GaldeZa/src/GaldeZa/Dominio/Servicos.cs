// Services the add-on's kernel binds; nothing in this code calls a member of them yet.
namespace GaldeZa.Dominio.Bpe
{
    public class ServicoDaNotaFiscal
    {
    }
}

namespace GaldeZa.Dominio.Bpe.Auxiliares
{
    public class ServicoVisualizadorDeArquivos
    {
    }

    public class ServicoDeEmailAuxiliar
    {
    }
}

namespace GaldeZa.Dominio.Bpe.Emitentes
{
    public class ServicoDeEmitentes
    {
    }

    public interface ITodosOsTiposDeEmitente
    {
    }
}

namespace GaldeZa.Dominio.Bpe.Impressoes
{
    public class ServicoDaDanfeBpe
    {
    }

    /// <summary>
    /// The same split applies here: the contract is in the domain, and ServicoDeImpressao
    /// implements it in GaldeZa.Infra.Bpe.Impressoes.
    /// </summary>
    public interface IServicoDeImpressao
    {
    }
}

namespace GaldeZa.Dominio.Bpe.Mapper
{
    public class NotaFiscalMapper
    {
    }
}

namespace GaldeZa.Dominio.ConfiguracoesGerais.Entidades
{
    /// <summary>
    /// Here the interface and its class share one namespace, as with ITodosOsEnumeradores and
    /// IServicoDeDocumentosDoSap below.
    /// </summary>
    public interface IServicoDeEntidadesConfiguradas
    {
    }

    public class ServicoDeEntidadesConfiguradas : IServicoDeEntidadesConfiguradas
    {
    }
}

namespace GaldeZa.Dominio.Enumeradores
{
    public interface ITodosOsEnumeradores
    {
    }

    public class TodosOsEnumeradores : ITodosOsEnumeradores
    {
    }
}

namespace GaldeZa.Dominio.Sbo.Configuracoes
{
    public class ServicoDeConfiguracaoDeEmitente
    {
    }
}

namespace GaldeZa.Dominio.Sbo.Documentos
{
    public interface IServicoDeDocumentosDoSap
    {
    }

    public class ServicoDeDocumentosDoSap : IServicoDeDocumentosDoSap
    {
    }

    public class ServicoDeSequenciaDeNotaFiscalDoSap
    {
    }
}

namespace GaldeZa.DI.Boletos
{
    public class ServicoDoStatusDeBoletos
    {
    }
}

namespace GaldeZa.Infra.Bpe
{
    using GaldeZa.Dominio.Bpe.Emitentes;

    public class ServicoDeHistoricosDaNotaFiscal
    {
    }

    public class TodosOsTiposDeEmitente : ITodosOsTiposDeEmitente
    {
    }
}

namespace GaldeZa.Infra.Bpe.Auxiliares
{
    public class ServicoDeEmail
    {
    }
}

namespace GaldeZa.Infra.Bpe.Impressoes
{
    using GaldeZa.Dominio.Bpe.Impressoes;

    public class ServicoDeImpressao : IServicoDeImpressao
    {
    }
}

namespace GaldeZa.Infra.BancoDeDados
{
    /// <summary>
    /// Declared in the Infra namespace next to its implementation, unlike the domain contracts
    /// above, whose classes live elsewhere.
    /// </summary>
    public interface ITransactionLogService
    {
    }

    public class TransactionLogService : ITransactionLogService
    {
    }
}
