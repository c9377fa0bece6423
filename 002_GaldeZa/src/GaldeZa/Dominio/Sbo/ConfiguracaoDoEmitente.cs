namespace GaldeZa.Dominio.Sbo
{
    using System;

    public class ConfiguracaoDoEmitente
    {
        /// <summary>
        /// Stamps the emission with the SAP server's time of day.
        /// </summary>
        public bool HoraDoServidorParaEmissao { get; set; }
    }

    /// <summary>
    /// The SAP server's clock.
    /// </summary>
    public interface IDataDoServidor
    {
        DateTime DataAgora();
    }
}
