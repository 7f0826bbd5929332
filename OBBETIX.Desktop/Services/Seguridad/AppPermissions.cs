/*
 * Defines the string keys used to authorize actions in the desktop app, plus a read-only catalog
 * that pairs keys with a module label, a group label, a description and an EsEspecial flag for a
 * role manager screen. Keys follow a dotted Module.Area.Action pattern. The catalog's Modulo and
 * Grupo are written out by hand in each entry rather than derived from the key, so the two can
 * differ. Because the keys are const, Catalogo can reference them in its static initializer
 * without depending on field order. Their text is also compiled into every caller that uses them.
 */
using System.Collections.Generic;

namespace OBBETIX.Desktop.Services.Seguridad
{
    /// <summary>
    /// Registry centralizado de nombres de claves de autorización de la aplicación.
    /// </summary>
    public static class AppPermissions
    {
        // ======================================================================
        // MÓDULO: INVENTARIO
        // ======================================================================
        public const string Inventario_Productos_Ver = "Inventario.Productos.Ver";
        /// <summary>
        /// The string value, not the field name, is the key. Renaming the field only changes C#
        /// references, while editing the quoted text produces a different key.
        /// </summary>
        public const string Inventario_Productos_Crear = "Inventario.Productos.Crear";
        public const string Inventario_Productos_Editar = "Inventario.Productos.Editar";
        public const string Inventario_Productos_Eliminar = "Inventario.Productos.Eliminar";
        /// <summary>
        /// Catalogued with EsEspecial true and with "(Sensible)" in its description. The flag and
        /// the tag are set separately in each catalog entry, so changing one leaves the other as it
        /// was.
        /// </summary>
        public const string Inventario_Productos_VerCostos = "Inventario.Productos.VerCostos";

        /// <summary>
        /// In Catalogo the category keys share the INVENTARIO module and the "Categorías" group,
        /// and none of them is flagged EsEspecial.
        /// </summary>
        public const string Inventario_Categorias_Ver = "Inventario.Categorias.Ver";
        public const string Inventario_Categorias_Crear = "Inventario.Categorias.Crear";
        public const string Inventario_Categorias_Editar = "Inventario.Categorias.Editar";
        public const string Inventario_Categorias_Eliminar = "Inventario.Categorias.Eliminar";

        /// <summary>
        /// The catalog groups the loss keys as "Salidas / Pérdidas" and flags only Anular as
        /// EsEspecial, so registering a loss is an ordinary entry while reversing one is marked
        /// sensitive.
        /// </summary>
        public const string Inventario_Perdidas_Ver = "Inventario.Perdidas.Ver";
        public const string Inventario_Perdidas_Registrar = "Inventario.Perdidas.Registrar";
        public const string Inventario_Perdidas_Anular = "Inventario.Perdidas.Anular";

        /// <summary>
        /// Despite the Inventario prefix, Catalogo lists these under module CAJA in the group
        /// "Salidas de Caja Chica (POS)". It describes them as cash taken out of the counter
        /// drawer, and describes Editar and Eliminar as limited to the current session.
        /// </summary>
        public const string Inventario_Gastos_Ver = "Inventario.Gastos.Ver";
        public const string Inventario_Gastos_Crear = "Inventario.Gastos.Crear";
        public const string Inventario_Gastos_Editar = "Inventario.Gastos.Editar";
        public const string Inventario_Gastos_Eliminar = "Inventario.Gastos.Eliminar";

        // Caja Chica (Gastos del POS de Inventario)
        public const string Caja_GastosPos_Ver = "Caja.GastosPos.Ver";
        /// <summary>
        /// The Caja.GastosPos values are different strings from the Inventario.Gastos keys above,
        /// so any comparison by value treats the two sets as separate keys.
        /// </summary>
        public const string Caja_GastosPos_Crear = "Caja.GastosPos.Crear";
        public const string Caja_GastosPos_Editar = "Caja.GastosPos.Editar";
        public const string Caja_GastosPos_Eliminar = "Caja.GastosPos.Eliminar";

        // ======================================================================
        // MÓDULO: COMPRAS
        // ======================================================================
        public const string Compras_Ordenes_Ver = "Compras.Ordenes.Ver";
        /// <summary>
        /// Of the purchase order keys, only Anular is flagged EsEspecial in Catalogo; viewing and
        /// creating orders are ordinary entries.
        /// </summary>
        public const string Compras_Ordenes_Crear = "Compras.Ordenes.Crear";
        public const string Compras_Ordenes_Anular = "Compras.Ordenes.Anular";
        /// <summary>
        /// Uses the verb Gestionar rather than a CRUD action and sits inside the "Órdenes de
        /// Compra" group of Catalogo instead of a group of its own. It is flagged EsEspecial, and
        /// its description covers managing and settling import landed costs.
        /// </summary>
        public const string Compras_CostosLanded_Gestionar = "Compras.CostosLanded.Gestionar";

        /// <summary>
        /// The supplier keys are plain view/create/edit/delete entries in the "Proveedores" group,
        /// none flagged EsEspecial.
        /// </summary>
        public const string Compras_Proveedores_Ver = "Compras.Proveedores.Ver";
        public const string Compras_Proveedores_Crear = "Compras.Proveedores.Crear";
        public const string Compras_Proveedores_Editar = "Compras.Proveedores.Editar";
        public const string Compras_Proveedores_Eliminar = "Compras.Proveedores.Eliminar";

        // ======================================================================
        // MÓDULO: VENTAS
        // ======================================================================
        public const string Ventas_POS_Acceso = "Ventas.POS.Acceso";
        /// <summary>
        /// Acceso and Crear are separate entries in the catalog. Acceso is described as opening the
        /// sales terminal screen, and Crear as issuing and charging tickets.
        /// </summary>
        public const string Ventas_POS_Crear = "Ventas.POS.Crear";
        /// <summary>
        /// Both discounting and voiding an already charged sale are flagged EsEspecial in Catalogo.
        /// Among the sales keys, only these two and Creditos_Prorrogar carry the flag.
        /// </summary>
        public const string Ventas_POS_AplicarDescuento = "Ventas.POS.AplicarDescuento";
        public const string Ventas_POS_AnularVenta = "Ventas.POS.AnularVenta";

        /// <summary>
        /// The customer keys are plain view/create/edit/delete entries in the "Clientes" group,
        /// none flagged EsEspecial.
        /// </summary>
        public const string Ventas_Clientes_Ver = "Ventas.Clientes.Ver";
        public const string Ventas_Clientes_Crear = "Ventas.Clientes.Crear";
        public const string Ventas_Clientes_Editar = "Ventas.Clientes.Editar";
        public const string Ventas_Clientes_Eliminar = "Ventas.Clientes.Eliminar";

        /// <summary>
        /// Collecting a credit payment is an ordinary entry, while granting an extension of the due
        /// date is flagged EsEspecial; both sit in the "Cuentas por Cobrar" group.
        /// </summary>
        public const string Ventas_Creditos_Ver = "Ventas.Creditos.Ver";
        public const string Ventas_Creditos_Cobrar = "Ventas.Creditos.Cobrar";
        public const string Ventas_Creditos_Prorrogar = "Ventas.Creditos.Prorrogar";

        /// <summary>
        /// Reprinting is a separate key from viewing history, so the catalog lists it as its own
        /// entry in "Historial de Ventas".
        /// </summary>
        public const string Ventas_Historial_Ver = "Ventas.Historial.Ver";
        public const string Ventas_Historial_Reimprimir = "Ventas.Historial.Reimprimir";

        // ======================================================================
        // MÓDULO: CAJA
        // ======================================================================
        public const string Caja_Turno_Aperturar = "Caja.Turno.Aperturar";
        /// <summary>
        /// The catalog describes Cerrar as closing the cash session and producing the
        /// reconciliation, and HacerConteo as the physical count of bills. None of the shift keys
        /// is flagged EsEspecial.
        /// </summary>
        public const string Caja_Turno_Cerrar = "Caja.Turno.Cerrar";
        public const string Caja_Turno_HacerConteo = "Caja.Turno.HacerConteo";

        /// <summary>
        /// In the ledger group, viewing and registering manual income or outflows are ordinary
        /// entries, while Anular is flagged EsEspecial.
        /// </summary>
        public const string Caja_LibroMayor_Ver = "Caja.LibroMayor.Ver";
        public const string Caja_LibroMayor_Registrar = "Caja.LibroMayor.Registrar";
        public const string Caja_LibroMayor_Anular = "Caja.LibroMayor.Anular";

        // ======================================================================
        // MÓDULO: REPORTES
        // ======================================================================
        public const string Reportes_Ventas_Ver = "Reportes.Ventas.Ver";
        /// <summary>
        /// All report keys share the REPORTES module and the single "Informes" group in Catalogo.
        /// </summary>
        public const string Reportes_Compras_Ver = "Reportes.Compras.Ver";
        public const string Reportes_Diario_Ver = "Reportes.Diario.Ver";
        public const string Reportes_Dashboard_Ver = "Reportes.Dashboard.Ver";
        /// <summary>
        /// This key has only two dotted segments, unlike the three-part keys elsewhere, so code
        /// that splits keys on dots cannot assume a fixed count. Its catalog description also
        /// covers PDF export, and it is flagged EsEspecial.
        /// </summary>
        public const string Reportes_ExportarExcel = "Reportes.ExportarExcel";

        // ======================================================================
        // MÓDULO: ADMINISTRADOR
        // ======================================================================
        public const string Admin_Usuarios_Gestionar = "Admin.Usuarios.Gestionar";
        /// <summary>
        /// Both Seguridad keys have EsEspecial false in Catalogo even though they govern users and
        /// roles. The flag follows each entry's literal value, not its group or module.
        /// </summary>
        public const string Admin_Roles_Gestionar = "Admin.Roles.Gestionar";
        /// <summary>
        /// The key ends in Ver, but its catalog description covers both viewing and modifying
        /// global settings. It shares the Sistema group with Admin_Monedas_Gestionar.
        /// </summary>
        public const string Admin_Configuracion_Ver = "Admin.Configuracion.Ver";
        /// <summary>
        /// The catalog describes this key as managing currencies and the day's exchange rates.
        /// </summary>
        public const string Admin_Monedas_Gestionar = "Admin.Monedas.Gestionar";

        // ======================================================================
        // MÓDULO: FINANZAS
        // ======================================================================
        public const string Finanzas_GastosAdmin_Ver = "Finanzas.GastosAdmin.Ver";
        /// <summary>
        /// The administrative expense keys are distinct from the petty-cash keys under CAJA. Of
        /// these, only Eliminar is flagged EsEspecial, and its description covers both deleting and
        /// voiding.
        /// </summary>
        public const string Finanzas_GastosAdmin_Crear = "Finanzas.GastosAdmin.Crear";
        public const string Finanzas_GastosAdmin_Editar = "Finanzas.GastosAdmin.Editar";
        public const string Finanzas_GastosAdmin_Eliminar = "Finanzas.GastosAdmin.Eliminar";
        /// <summary>
        /// Sits in the same "Gastos Administrativos" group as the expense keys. It is described as
        /// managing expense categories and their fixed/variable classifiers, and is not flagged
        /// EsEspecial.
        /// </summary>
        public const string Finanzas_CategoriasGasto_Gestionar = "Finanzas.CategoriasGasto.Gestionar";

        /// <summary>
        /// Catálogo completo y estructurado de todos los permisos con sus metadatos para el Role Manager.
        /// </summary>
        public static readonly IReadOnlyList<PermisoMetadata> Catalogo = new List<PermisoMetadata>
        {
            // INVENTARIO
            new(Inventario_Productos_Ver, "INVENTARIO", "Productos", "Consultar listado de productos y existencias", false),
            new(Inventario_Productos_Crear, "INVENTARIO", "Productos", "Crear y registrar nuevos productos", false),
            new(Inventario_Productos_Editar, "INVENTARIO", "Productos", "Modificar datos y presentaciones de productos", false),
            new(Inventario_Productos_Eliminar, "INVENTARIO", "Productos", "Eliminar productos del catálogo", false),
            new(Inventario_Productos_VerCostos, "INVENTARIO", "Productos", "Ver precios de compra y costos unitarios (Sensible)", true),

            new(Inventario_Categorias_Ver, "INVENTARIO", "Categorías", "Ver categorías de productos", false),
            new(Inventario_Categorias_Crear, "INVENTARIO", "Categorías", "Crear nuevas categorías", false),
            new(Inventario_Categorias_Editar, "INVENTARIO", "Categorías", "Editar categorías existentes", false),
            new(Inventario_Categorias_Eliminar, "INVENTARIO", "Categorías", "Eliminar categorías", false),

            new(Inventario_Perdidas_Ver, "INVENTARIO", "Salidas / Pérdidas", "Ver registro de mermas y productos dañados", false),
            new(Inventario_Perdidas_Registrar, "INVENTARIO", "Salidas / Pérdidas", "Registrar salida de stock por merma o daño", false),
            new(Inventario_Perdidas_Anular, "INVENTARIO", "Salidas / Pérdidas", "Anular registros de pérdida de stock (Sensible)", true),

            new(Inventario_Gastos_Ver, "CAJA", "Salidas de Caja Chica (POS)", "Ver registro de salidas de efectivo de la gaveta de mostrador", false),
            new(Inventario_Gastos_Crear, "CAJA", "Salidas de Caja Chica (POS)", "Registrar salidas imprevistas de efectivo en caja chica", false),
            new(Inventario_Gastos_Editar, "CAJA", "Salidas de Caja Chica (POS)", "Modificar salidas de efectivo de la sesión actual", false),
            new(Inventario_Gastos_Eliminar, "CAJA", "Salidas de Caja Chica (POS)", "Anular salidas de efectivo de la sesión actual", false),

            // COMPRAS
            new(Compras_Ordenes_Ver, "COMPRAS", "Órdenes de Compra", "Ver historial y detalle de compras realizadas", false),
            new(Compras_Ordenes_Crear, "COMPRAS", "Órdenes de Compra", "Registrar nuevas órdenes de compra y facturas", false),
            new(Compras_Ordenes_Anular, "COMPRAS", "Órdenes de Compra", "Anular compras registradas (Sensible)", true),
            new(Compras_CostosLanded_Gestionar, "COMPRAS", "Órdenes de Compra", "Gestionar y liquidar costos Landed de importación (Sensible)", true),

            new(Compras_Proveedores_Ver, "COMPRAS", "Proveedores", "Ver catálogo de proveedores", false),
            new(Compras_Proveedores_Crear, "COMPRAS", "Proveedores", "Registrar nuevos proveedores", false),
            new(Compras_Proveedores_Editar, "COMPRAS", "Proveedores", "Editar información de proveedores", false),
            new(Compras_Proveedores_Eliminar, "COMPRAS", "Proveedores", "Eliminar proveedores", false),

            // VENTAS
            new(Ventas_POS_Acceso, "VENTAS", "Punto de Venta (POS)", "Acceder a la pantalla del terminal de ventas", false),
            new(Ventas_POS_Crear, "VENTAS", "Punto de Venta (POS)", "Emitir y cobrar tickets de venta", false),
            new(Ventas_POS_AplicarDescuento, "VENTAS", "Punto de Venta (POS)", "Aplicar descuentos directos en la venta (Sensible)", true),
            new(Ventas_POS_AnularVenta, "VENTAS", "Punto de Venta (POS)", "Anular comprobantes y ventas ya cobradas (Sensible)", true),

            new(Ventas_Clientes_Ver, "VENTAS", "Clientes", "Ver cartera de clientes", false),
            new(Ventas_Clientes_Crear, "VENTAS", "Clientes", "Registrar nuevos clientes", false),
            new(Ventas_Clientes_Editar, "VENTAS", "Clientes", "Modificar datos de clientes", false),
            new(Ventas_Clientes_Eliminar, "VENTAS", "Clientes", "Eliminar clientes", false),

            new(Ventas_Creditos_Ver, "VENTAS", "Cuentas por Cobrar", "Consultar saldos pendientes de crédito", false),
            new(Ventas_Creditos_Cobrar, "VENTAS", "Cuentas por Cobrar", "Registrar amortizaciones y cobros de crédito", false),
            new(Ventas_Creditos_Prorrogar, "VENTAS", "Cuentas por Cobrar", "Conceder prórrogas de vencimiento de crédito (Sensible)", true),

            new(Ventas_Historial_Ver, "VENTAS", "Historial de Ventas", "Ver auditoría y ventas pasadas", false),
            new(Ventas_Historial_Reimprimir, "VENTAS", "Historial de Ventas", "Reimprimir tickets de venta", false),

            // CAJA
            new(Caja_Turno_Aperturar, "CAJA", "Turnos de Caja", "Abrir turnos y sesiones de caja", false),
            new(Caja_Turno_Cerrar, "CAJA", "Turnos de Caja", "Cerrar sesión de caja y generar cuadre", false),
            new(Caja_Turno_HacerConteo, "CAJA", "Turnos de Caja", "Realizar arqueos y conteo físico de billetes", false),

            new(Caja_LibroMayor_Ver, "CAJA", "Libro Mayor", "Ver el libro mayor y flujo de caja", false),
            new(Caja_LibroMayor_Registrar, "CAJA", "Libro Mayor", "Registrar ingresos o egresos manuales de caja", false),
            new(Caja_LibroMayor_Anular, "CAJA", "Libro Mayor", "Anular movimientos financieros de caja (Sensible)", true),

            // REPORTES
            new(Reportes_Ventas_Ver, "REPORTES", "Informes", "Ver reporte consolidado de ventas", false),
            new(Reportes_Compras_Ver, "REPORTES", "Informes", "Ver reporte consolidado de compras", false),
            new(Reportes_Diario_Ver, "REPORTES", "Informes", "Consultar el reporte diario integral", false),
            new(Reportes_Dashboard_Ver, "REPORTES", "Informes", "Acceder al Dashboard Analítico & BI", false),
            new(Reportes_ExportarExcel, "REPORTES", "Informes", "Exportar datos a archivos Excel/PDF (Sensible)", true),

            // ADMINISTRADOR
            new(Admin_Usuarios_Gestionar, "ADMINISTRADOR", "Seguridad", "Crear, editar y administrar usuarios y operadores", false),
            new(Admin_Roles_Gestionar, "ADMINISTRADOR", "Seguridad", "Administrar roles y sus plantillas de permisos", false),
            new(Admin_Configuracion_Ver, "ADMINISTRADOR", "Sistema", "Ver y modificar configuraciones globales del sistema", false),
            new(Admin_Monedas_Gestionar, "ADMINISTRADOR", "Sistema", "Gestionar monedas y tasas de cambio del día", false),

            // FINANZAS
            new(Finanzas_GastosAdmin_Ver, "FINANZAS", "Gastos Administrativos", "Ver listado y analítica de gastos empresariales y corporativos", false),
            new(Finanzas_GastosAdmin_Crear, "FINANZAS", "Gastos Administrativos", "Registrar nuevos gastos administrativos y pagos corporativos", false),
            new(Finanzas_GastosAdmin_Editar, "FINANZAS", "Gastos Administrativos", "Modificar gastos administrativos registrados", false),
            new(Finanzas_GastosAdmin_Eliminar, "FINANZAS", "Gastos Administrativos", "Eliminar o anular gastos administrativos (Sensible)", true),
            new(Finanzas_CategoriasGasto_Gestionar, "FINANZAS", "Gastos Administrativos", "Gestionar catálogo de categorías y clasificadores fijos/variables", false)
        };

        /// <summary>
        /// Metadatos descriptivos de cada clave de permiso de la aplicación.
        /// </summary>
        public record PermisoMetadata(string Codigo, string Modulo, string Grupo, string Descripcion, bool EsEspecial);
    }
}
