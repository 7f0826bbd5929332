/*
 * Holds an import count and a seeding flag, and says whether anything changed.
 */
namespace ZenvaRa.Moneda.Data
{
    public sealed record ResultadoImportacionMoneda(int Importadas, bool SiembraBasePorDefecto)
    {
        /// <summary>
        /// True if anything was imported or the seeding flag is set, so (0, false) gives false.
        /// </summary>
        public bool RealizoCambios => Importadas > 0 || SiembraBasePorDefecto;
    }
}
