/*
 * Adds to the partial form class two shared lookup tables that pair numeric values with Portuguese
 * word labels.
 */
#region Using

using Nampula.UI;
using System.Collections.Generic;

#endregion Using

namespace GaldeZa.Bpe.UI.Configuracoes
{
    public partial class EmitenteForm : Form
    {
        /// <summary>
        /// Keys are boxed ints, so looking up 10 finds "Dez", but 10L or "10" does not.
        /// </summary>
        public static Dictionary<object, string> tentativasDeConexao = new Dictionary<object, string>()
        {
            { 1, "Um" }, { 3, "Três" }, { 5, "Cinco" }, { 7, "Sete" }, { 10, "Dez" }, { 15, "Quinze" },
            { 20, "Vinte" }, { 25, "Vinte e Cinco" }, { 30, "Trinta" }, { 35, "Trinta e Cinco" }, { 40, "Quarenta" }, { 45, "Quarenta e Cinco" }, { 50, "Cinquenta" }
        };

        /// <summary>
        /// Holds only the four values 3 to 6.
        /// </summary>
        public static Dictionary<object, string> tempoDeEspera = new Dictionary<object, string>()
        {
            { 3, "Três" }, { 4, "Quatro" }, { 5, "Cinco" }, { 6, "Seis" }
        };
    }
}
