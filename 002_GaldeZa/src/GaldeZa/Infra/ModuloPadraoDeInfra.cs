/*
 * Binds the application version as one shared instance per kernel. It also holds a static kernel
 * for the database layer, which stays null until something assigns it.
 */
namespace GaldeZa.Infra
{
    using GaldeZa.Dominio.Contexto;
    using Ninject;
    using Ninject.Modules;

    public class ModuloPadraoDeInfra : NinjectModule
    {
        public override void Load()
        {
            Bind<IVersaoDoAplicativo>().To<VersaoDoAplicativo>().InSingletonScope();
        }
    }

    public class VersaoDoAplicativo : IVersaoDoAplicativo
    {
    }

    /// <summary>
    /// The kernel that the database layer resolves through.
    /// </summary>
    public static class DefaultKernelBaseForDb
    {
        public static IKernel Instance { get; set; }
    }
}
