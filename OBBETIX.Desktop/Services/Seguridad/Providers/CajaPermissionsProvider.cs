/*
 * Declares the cash-register module's permissions: the properties identify it as CAJA in the Pos
 * area, and ObtenerPermisos returns ten definitions in three groups. The first six cover shifts
 * and the cash ledger. The last four have codes beginning with "Inventario." but pass Modulo:
 * CodigoModulo, so they belong to CAJA and not to the inventory module's provider. Only the ledger
 * annulment entry is flagged EsEspecial.
 */
using ZenvaRa.Rbac.Shared.Ports;

namespace OBBETIX.Desktop.Services.Seguridad.Providers
{
    public class CajaPermissionsProvider : IModuloPermisosProvider
    {
        public AreaModulo Area => AreaModulo.Pos;
        /// <summary>
        /// CodigoModulo feeds the Modulo field of all ten entries, including the four whose Codigo
        /// starts with Inventario.; the code prefix and the module are set independently of each
        /// other.
        /// </summary>
        public string CodigoModulo => "CAJA";
        public string NombreModulo => "Caja & Flujo Operativo";
        public string IconoModulo => "Payments";

        /// <summary>
        /// Returns a fresh list on each call, in declaration order: three Turnos de Caja entries,
        /// then three Libro Mayor de Caja entries, then four Salidas de Caja Chica (POS) entries,
        /// for 3 + 3 + 4 = 10.
        /// </summary>
        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos()
        {
            // The "(Sensible)" suffix in a Descripcion is plain text and is not derived from
            // EsEspecial. Here it appears only on Caja.LibroMayor.Anular, which is also the one
            // entry with EsEspecial set to true, so the two have to be kept in step by hand. Every
            // entry passes AreaModulo.Pos explicitly, the same value as the provider's Area.
            return new List<ModuloPermisoDefinition>
            {
                new(
                    Codigo: "Caja.Turno.Aperturar",
                    Modulo: CodigoModulo,
                    Grupo: "Turnos de Caja",
                    Descripcion: "Abrir turnos y sesiones de caja",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Caja.Turno.Cerrar",
                    Modulo: CodigoModulo,
                    Grupo: "Turnos de Caja",
                    Descripcion: "Cerrar sesión de caja y generar cuadre",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Caja.Turno.HacerConteo",
                    Modulo: CodigoModulo,
                    Grupo: "Turnos de Caja",
                    Descripcion: "Realizar arqueos y conteo físico de billetes",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Caja.LibroMayor.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Libro Mayor de Caja",
                    Descripcion: "Ver el libro mayor y flujo de caja",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Caja.LibroMayor.Registrar",
                    Modulo: CodigoModulo,
                    Grupo: "Libro Mayor de Caja",
                    Descripcion: "Registrar ingresos o egresos manuales de caja",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Caja.LibroMayor.Anular",
                    Modulo: CodigoModulo,
                    Grupo: "Libro Mayor de Caja",
                    Descripcion: "Anular movimientos financieros de caja (Sensible)",
                    EsEspecial: true,
                    Area: AreaModulo.Pos),

                // ---- Código de permisos de Gastos operativos POS Venta ----
                new(
                    Codigo: "Inventario.Gastos.Ver",
                    Modulo: CodigoModulo,
                    Grupo: "Salidas de Caja Chica (POS)",
                    Descripcion: "Ver registro de salidas de efectivo de la gaveta de mostrador",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Gastos.Crear",
                    Modulo: CodigoModulo,
                    Grupo: "Salidas de Caja Chica (POS)",
                    Descripcion: "Registrar salidas imprevistas de efectivo en caja chica",
                    EsEspecial: false,    
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Gastos.Editar",
                    Modulo: CodigoModulo,
                    Grupo: "Salidas de Caja Chica (POS)",
                    Descripcion: "Modificar salidas de efectivo de la sesión actual",
                    EsEspecial: false,
                    Area: AreaModulo.Pos),

                new(
                    Codigo: "Inventario.Gastos.Eliminar",
                    Modulo: CodigoModulo,
                    Grupo: "Salidas de Caja Chica (POS)",
                    Descripcion: "Anular salidas de efectivo de la sesión actual",
                    EsEspecial: false,
                    Area: AreaModulo.Pos)
            };
        }
    }
}
