/*
 * Declares the reporting module's permissions: REPORTES in the Pos area, with five definitions all
 * under the single group Informes Analíticos. Four of them grant viewing of the sales, purchases,
 * daily and dashboard reports. The fifth, the export entry, is the only one with EsEspecial true.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class ReportesPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.Pos;
        public string CodigoModulo => "REPORTES";
        public string NombreModulo => "Reportes & Analítica";
        public string IconoModulo => "BarChart";

        /// <summary>
        /// Builds a fresh list on each call. Every entry takes its Modulo from CodigoModulo and
        /// passes AreaModulo.Pos explicitly.
        /// </summary>
        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            // Reportes.ExportarExcel has two dot-separated segments, unlike the three-segment
            // codes of the other four entries. Its (Sensible) suffix is typed text that matches
            // EsEspecial but is not derived from it, so the two are kept in step by hand.
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Reportes.Ventas.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Informes Analíticos",
                    Descripcion: "Ver reporte consolidado de ventas",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Reportes.Compras.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Informes Analíticos",
                    Descripcion: "Ver reporte consolidado de compras",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Reportes.Diario.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Informes Analíticos",
                    Descripcion: "Consultar el reporte diario integral",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Reportes.Dashboard.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Informes Analíticos",
                    Descripcion: "Acceder al Dashboard Analítico & BI",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Reportes.ExportarExcel",
                    Modulo: CodigoModulo,
                    Grupo: "Informes Analíticos",
                    Descripcion: "Exportar datos a archivos Excel/PDF (Sensible)",
                    EsEspecial: true,
                    Area: AreaModulo.Pos)
            };
        }
    }
}
