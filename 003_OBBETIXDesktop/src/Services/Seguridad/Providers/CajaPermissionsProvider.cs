using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class CajaPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.OBBETIX;
        public string CodigoModulo => "CAJA";
        public string NombreModulo => "Caja & Flujo Operativo";
        public string IconoModulo => "Payments";

        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Caja.Turno.Aperturar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Turnos de Caja",
                    Descripcion: "Abrir turnos y sesiones de caja",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Caja.Turno.Cerrar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Turnos de Caja",
                    Descripcion: "Cerrar sesión de caja y generar cuadre",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Caja.Turno.HacerConteo",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Turnos de Caja",
                    Descripcion: "Realizar arqueos y conteo físico de billetes",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Caja.LibroMayor.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Libro Mayor de Caja",
                    Descripcion: "Ver el libro mayor y flujo de caja",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Caja.LibroMayor.Registrar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Libro Mayor de Caja",
                    Descripcion: "Registrar ingresos o egresos manuales de caja",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Caja.LibroMayor.Anular",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Libro Mayor de Caja",
                    Descripcion: "Anular movimientos financieros de caja (Sensible)",
                    Sensible: true,
                    Area: AreaModulo.OBBETIX),

                // ---- Código de permisos de Gastos operativos POS Venta ----
                new(
                    Codigo: "Inventario.Gastos.Ver",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Salidas de Caja Chica (POS)",
                    Descripcion: "Ver registro de salidas de efectivo de la gaveta de mostrador",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Gastos.Crear",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Salidas de Caja Chica (POS)",
                    Descripcion: "Registrar salidas imprevistas de efectivo en caja chica",
                    Sensible: false,    
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Gastos.Editar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Salidas de Caja Chica (POS)",
                    Descripcion: "Modificar salidas de efectivo de la sesión actual",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX),

                new(
                    Codigo: "Inventario.Gastos.Eliminar",
                    CodigoModulo: CodigoModulo,
                    Categoria: "Salidas de Caja Chica (POS)",
                    Descripcion: "Anular salidas de efectivo de la sesión actual",
                    Sensible: false,
                    Area: AreaModulo.OBBETIX)
            };
        }
    }
}
