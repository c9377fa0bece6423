namespace GaldeZa.Infra.Bpe
{
    using Ninject.Modules;

    public class ModuloPadraoInfraBpe : NinjectModule
    {
        public override void Load()
        {
        }
    }
}
