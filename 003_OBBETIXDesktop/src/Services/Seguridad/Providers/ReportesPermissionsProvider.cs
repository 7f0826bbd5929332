using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class ReportesPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.OBBETIX;
        public string CodigoModulo => "REPORTES";
        public string NombreModulo => "Reportes & Analítica";
        public string IconoModulo => "BarChart";

        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Reportes.Ventas.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Informes Analíticos",
                    Descripcion: "Ver reporte consolidado de ventas",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Reportes.Compras.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Informes Analíticos",
                    Descripcion: "Ver reporte consolidado de compras",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Reportes.Diario.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Informes Analíticos",
                    Descripcion: "Consultar el reporte diario integral",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Reportes.Dashboard.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Informes Analíticos",
                    Descripcion: "Acceder al Dashboard Analítico & BI",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Reportes.ExportarExcel",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Informes Analíticos",
                    Descripcion: "Exportar datos a archivos Excel/PDF (Sensible)",
                    Sensible: true,
                    Area: AreaModulo.OBBETIX)
            };
        }
    }
}
