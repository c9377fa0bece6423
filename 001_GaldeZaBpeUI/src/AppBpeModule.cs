/*
 * Assembles the application's Ninject dependency container: the module binds UI, service, Sefaz
 * and domain types, and a static property builds one kernel from this module plus five other
 * modules. Load runs the four binding groups in a fixed order. Plain ToSelf or To bindings without
 * a scope are transient, so each resolve gives a new instance; InSingletonScope bindings share one
 * instance per kernel. Program adds more bindings to this same kernel at connection time, and
 * callers reach it through Instance or the AppKernelExtentions helpers.
 */
using Ninject;
using Ninject.Modules;
using GaldeZa.Dominio.Bpe;
using GaldeZa.Dominio.Bpe.Auxiliares;
using GaldeZa.Dominio.Bpe.Emitentes;
using GaldeZa.Dominio.Bpe.Impressoes;
using GaldeZa.Dominio.Bpe.Mapper;
using GaldeZa.Dominio.Bpe.Sefaz;
using GaldeZa.Dominio.ConfiguracoesGerais.Entidades;
using GaldeZa.Bpe.Sefaz;
using GaldeZa.Bpe.Sefaz.Conversores;
using GaldeZa.Bpe.Sefaz.Danfe;
using GaldeZa.Dominio.Contexto;
using GaldeZa.Dominio.Enumeradores;
using GaldeZa.Dominio.Sbo.Configuracoes;
using GaldeZa.Dominio.Sbo.Documentos;
using GaldeZa.Dominio.Sbo.Empresas;
using GaldeZa.Dominio.Sbo.Localizacoes;
using GaldeZa.DI.Boletos;
using GaldeZa.Infra;
using GaldeZa.Infra.Bpe;
using GaldeZa.Infra.Bpe.Auxiliares;
using GaldeZa.Infra.Bpe.Impressoes;
using GaldeZa.Sefaz;
using GaldeZa.Bpe.UI.Inicializacao.Menus;
using GaldeZa.Bpe.UI.Utilitarios;
using GaldeZa.Infra.BancoDeDados;

namespace GaldeZa.Bpe.UI
{
    public class AppBpeModule : NinjectModule
    {
        /// <summary>
        /// Shared kernel, created on the first read of Instance and kept for the rest of the
        /// process.
        /// </summary>
        private static IKernel _kernel;

        public override void Load()
        {
            LoadGenerals();
            LoadServices();
            LoadSefaz();
            LoadDominio();
        }

        /// <summary>
        /// Services without an interface are bound ToSelf so they can be requested by their
        /// concrete type. None has a scope, so each request builds a new object.
        /// </summary>
        private void LoadServices()
        {
            Bind<ServicoDeEmitentes>().ToSelf();
            Bind<ServicoDeConfiguracaoDeEmitente>().ToSelf();
            Bind<ServicoDeHistoricosDaNotaFiscal>().ToSelf();
            Bind<ServicoDoStatusDeBoletos>().ToSelf();
            Bind<NotaFiscalMapper>().ToSelf();

            Bind<ServicoDaNotaFiscal>().ToSelf();
            Bind<ServicoVisualizadorDeArquivos>().ToSelf();
            Bind<ServicoDaDanfeBpe>().ToSelf();
            Bind<ServicoDeEmail>().ToSelf();
            Bind<ServicoDeEmailAuxiliar>().ToSelf();

            Bind<IServicoDeEntidadesConfiguradas>().To<ServicoDeEntidadesConfiguradas>();
            Bind<IServicoDeImpressao>().To<ServicoDeImpressao>();
            Bind<ITodosOsTiposDeEmitente>().To<TodosOsTiposDeEmitente>();
        }

        private void LoadGenerals()
        {
            Bind<ICriadorDeMenus>().To<CriadorDeMenus>();
            Bind<IMsgException>().To<MsgException>();
        }

        /// <summary>
        /// Every Sefaz binding is a singleton, so the communicator, validators, certificate service
        /// and URL provider are each created once and shared by all consumers.
        /// </summary>
        private void LoadSefaz()
        {
            Bind<IComunicadorDaSefazDaBpe>().To<ComunicadorDaSefazDaBpe>().InSingletonScope();
            Bind<IImpressaoDanfeBpe>().To<ImpressaoDanfeBpe>().InSingletonScope();
            Bind<IValidadorDeSchemaDaBpe>().To<ValidadorDeSchemaDaBpe>().InSingletonScope();
            // The implementation is named with its full namespace, which picks the
            // ValidadorDeXmlDaBpe class from BrineNia.Bpe.Sefaz.
            Bind<IValidadorDeXmlDaBpe>().To<BrineNia.Bpe.Sefaz.ValidadorDeXmlDaBpe>().InSingletonScope();
            Bind<IServicoDoCertificado>().To<ServicoDoCertificado>().InSingletonScope();
            Bind<IUrlDosServicos>().To<UrlDoServicos>().InSingletonScope();
        }

        private void LoadDominio()
        {
            Bind<ITransactionLogService>().To<TransactionLogService>();
            Bind<ITodosOsEnumeradores>().To<TodosOsEnumeradores>().InSingletonScope();
            Bind<IServicoDeDocumentosDoSap>().To<ServicoDeDocumentosDoSap>();
            // Bound to itself but as a singleton, so every consumer sees the same sequence service
            // instance.
            Bind<ServicoDeSequenciaDeNotaFiscalDoSap>().ToSelf().InSingletonScope();
        }

        /// <summary>
        /// The first read builds the kernel with all six modules, and later reads reuse it through
        /// the null-coalescing assignment. On every read the kernel is also stored in
        /// DefaultKernelBaseForDb.Instance, so the database layer points at the same container.
        /// </summary>
        public static IKernel Instance
        {
            get
            {
                _kernel = _kernel ?? new StandardKernel(
                        new ModuloDeConversorDeXmlDaBpe(),
                        new ModuloPadraoDeInfra(),
                        new ModuloPadraoInfraBpe(),
                        new ModuloPadraoDaSefaz(),
                        new Dominio.Bpe.ModuloPadraoDominioBpe(),
                        new AppBpeModule());

                DefaultKernelBaseForDb.Instance = _kernel;
                return _kernel;
            }
        }
    }
}
