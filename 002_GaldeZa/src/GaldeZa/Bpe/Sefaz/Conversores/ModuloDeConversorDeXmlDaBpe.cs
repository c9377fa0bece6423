/*
 * Ninject registration, and lookup by schema version, of the converter that turns ticket data into
 * layout XML.
 */
namespace GaldeZa.Bpe.Sefaz.Conversores
{
    using System;
    using GaldeZa.Bpe.Sefaz.NT2025V00113;
    using GaldeZa.Dominio.Bpe.Sefaz;
    using Ninject.Modules;

    public class ModuloDeConversorDeXmlDaBpe : NinjectModule
    {
        public override void Load()
        {
            // A single ConversoresDeXmlDaBpe instance serves the whole kernel.
            Bind<IConversoresDeXmlDaBpe>().To<ConversoresDeXmlDaBpe>().InSingletonScope();
        }
    }

    /// <summary>
    /// The converter of each layout folder.
    /// </summary>
    public class ConversoresDeXmlDaBpe : IConversoresDeXmlDaBpe
    {
        private readonly ConversorDeXmlDaBpeParaNT2025v00113 _nt2025V00113;

        public ConversoresDeXmlDaBpe(ConversorDeXmlDaBpeParaNT2025v00113 nt2025V00113)
        {
            _nt2025V00113 = nt2025V00113;
        }

        public IConversorDeXmlDaBpe ObterConversorPara(string versaoSchema)
        {
            // This is an exact, case-sensitive match, so neither "nt2025v00113" nor a null version
            // matches.
            if (versaoSchema == "NT2025V00113")
                return _nt2025V00113;

            // Every other version ends here; for null the message simply ends after the colon.
            throw new NotSupportedException("Versão de schema não suportada: " + versaoSchema);
        }
    }
}
