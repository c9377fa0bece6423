/*
 * Ninject module for the BP-e domain; its Load binds nothing.
 */
namespace GaldeZa.Dominio.Bpe
{
    using Ninject.Modules;

    public class ModuloPadraoDominioBpe : NinjectModule
    {
        public override void Load()
        {
        }
    }
}
