namespace GaldeZa.Bpe.Sefaz.NT2025V00113
{
    using System.Collections.Generic;

    public static class Consts
    {
        /// <summary>
        /// The value group of each IBS/CBS CST that carries one.
        /// </summary>
        public static readonly Dictionary<int, string> GrupoCst = new Dictionary<int, string>
        {
            { 0, "000" },
            { 200, "200" },
            { 410, "410" }
        };

        /// <summary>
        /// CSTs of immunity, left out of the IBS/CBS totals.
        /// </summary>
        public static readonly HashSet<string> GrupoCstImune = new HashSet<string> { "410" };
    }
}
