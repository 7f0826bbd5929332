/*
 * Creates the full SQLite schema in Up and removes it again in Down, using Entity Framework Core
 * migration builder calls. Up first creates the tables that reference no other table, then the
 * tables whose foreign keys point at them, then the detail tables, and last one non-unique index
 * for each foreign key column. Down drops dependent tables before the tables they reference.
 * Integers and booleans are stored as INTEGER, while strings, decimals, DateTime and DateOnly
 * values are all stored as TEXT, as the SQLite provider maps them.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace OBBETIX.StoreLogic.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreate : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // CajaSesiones references no other table. Its IdUsuario and IdUsuarioCierre are plain
            // integers, so the database never checks that they name an existing Usuarios row. The
            // closing columns (IdUsuarioCierre, FechaCierre, ComentarioCierre) accept null while
            // the opening ones do not. The four money columns are independent TEXT decimals with
            // no computed relation between them, so whatever writes a row must keep them
            // consistent.
            migrationBuilder.CreateTable(
                name: "CajaSesiones",
                columns: table => new
                {
                    IdSesion = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false),
                    IdUsuarioCierre = table.Column<int>(type: "INTEGER", nullable: true),
                    FechaApertura = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaCierre = table.Column<DateTime>(type: "TEXT", nullable: true),
                    MontoInicial = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalEsperado = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalContado = table.Column<decimal>(type: "TEXT", nullable: false),
                    Diferencia = table.Column<decimal>(type: "TEXT", nullable: false),
                    Estado = table.Column<string>(type: "TEXT", nullable: false),
                    ComentarioApertura = table.Column<string>(type: "TEXT", nullable: true),
                    ComentarioCierre = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    // A single INTEGER primary key marked with the Autoincrement annotation
                    // becomes SQLite's rowid alias with AUTOINCREMENT. Ids are then never reused:
                    // if rows 1 to 5 exist and row 5 is deleted, the next insert gets 6, not 5.
                    // Every table in this migration declares its key the same way.
                    table.PrimaryKey("PK_CajaSesiones", x => x.IdSesion);
                });

            // Categorias is the principal of Productos.IdCategoria under Restrict, so a category
            // row cannot be deleted while any product still points at it. Estado is a boolean
            // stored as INTEGER 0 or 1. Both Estado and FechaRegistro are non-nullable with no
            // database default, so inserts must supply them.
            migrationBuilder.CreateTable(
                name: "Categorias",
                columns: table => new
                {
                    IdCategoria = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Descripcion = table.Column<string>(type: "TEXT", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Constraint names follow the PK_ plus table name pattern used throughout. The
                    // index on Productos.IdCategoria, created further down, lets SQLite find
                    // dependent products when a row here is deleted.
                    table.PrimaryKey("PK_Categorias", x => x.IdCategoria);
                });

            // CategoriasGastos also names its key IdCategoria, but it is a separate table from
            // Categorias. Gastos.IdCategoria points here under Restrict, while
            // Productos.IdCategoria points at Categorias. Mixing the two up in raw SQL would join
            // unrelated rows without any error.
            migrationBuilder.CreateTable(
                name: "CategoriasGastos",
                columns: table => new
                {
                    IdCategoria = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", nullable: false),
                    EsGastoFijo = table.Column<bool>(type: "INTEGER", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CategoriasGastos", x => x.IdCategoria);
                });

            // Clientes is referenced through the nullable IdCliente of both Ventas and
            // CotizacionesVenta. Documento is required but has no unique index, so the database
            // accepts two clients with the same document.
            migrationBuilder.CreateTable(
                name: "Clientes",
                columns: table => new
                {
                    IdCliente = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Documento = table.Column<string>(type: "TEXT", nullable: false),
                    NombreCompleto = table.Column<string>(type: "TEXT", nullable: false),
                    Telefono = table.Column<string>(type: "TEXT", nullable: true),
                    Correo = table.Column<string>(type: "TEXT", nullable: true),
                    Direccion = table.Column<string>(type: "TEXT", nullable: true),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Nothing cascades from Clientes. Deleting a client still referenced by a sale
                    // or a quote is refused at the database level, because both foreign keys use
                    // the builder's default action.
                    table.PrimaryKey("PK_Clientes", x => x.IdCliente);
                });

            // ConceptosCostos holds only a key and a name. CostosAdicionales.IdConcepto stores ids
            // of this table without a foreign key, so deleting a concept leaves those values in
            // place. CostosAdicionales also keeps its own required Concepto text.
            migrationBuilder.CreateTable(
                name: "ConceptosCostos",
                columns: table => new
                {
                    IdConcepto = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ConceptosCostos", x => x.IdConcepto);
                });

            // ConfiguracionesImpresoras has no relations, and nothing in the schema limits it to
            // one row. Both printer names are nullable, but AnchoPapelTicket is a required string.
            // TipoFormulaMargenDefault is an int of the same kind as
            // PresentacionesProductos.TipoFormulaMargen.
            migrationBuilder.CreateTable(
                name: "ConfiguracionesImpresoras",
                columns: table => new
                {
                    IdConfiguracionImpresora = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ImpresoraTicketVenta = table.Column<string>(type: "TEXT", nullable: true),
                    ImpresoraEtiquetasProductos = table.Column<string>(type: "TEXT", nullable: true),
                    AnchoPapelTicket = table.Column<string>(type: "TEXT", nullable: false),
                    AutoImprimirTicket = table.Column<bool>(type: "INTEGER", nullable: false),
                    AutoAgregarAlEscanearVentas = table.Column<bool>(type: "INTEGER", nullable: false),
                    TipoFormulaMargenDefault = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaActualizacion = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ConfiguracionesImpresoras", x => x.IdConfiguracionImpresora);
                });

            // CostosAdicionales ties each row to another record through the ModuloOrigen text plus
            // the ReferenciaId integer, rather than through a foreign key. Which table
            // ReferenciaId belongs to depends on the text, so the database cannot check the
            // reference, and deleting the target row leaves these rows behind. IdConcepto and
            // IdGasto are likewise unchecked nullable integers.
            migrationBuilder.CreateTable(
                name: "CostosAdicionales",
                columns: table => new
                {
                    IdCostoAdicional = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ModuloOrigen = table.Column<string>(type: "TEXT", nullable: false),
                    ReferenciaId = table.Column<int>(type: "INTEGER", nullable: false),
                    IdConcepto = table.Column<int>(type: "INTEGER", nullable: true),
                    Concepto = table.Column<string>(type: "TEXT", nullable: false),
                    CategoriaCosto = table.Column<string>(type: "TEXT", nullable: false),
                    Descripcion = table.Column<string>(type: "TEXT", nullable: true),
                    Monto = table.Column<decimal>(type: "TEXT", nullable: false),
                    MetodoProrrateo = table.Column<string>(type: "TEXT", nullable: false),
                    IdGasto = table.Column<int>(type: "INTEGER", nullable: true),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // MetodoProrrateo and CategoriaCosto are required free text. Any set of
                    // allowed values is not enforced in the schema.
                    table.PrimaryKey("PK_CostosAdicionales", x => x.IdCostoAdicional);
                });

            // DescuentosAdicionales uses the same ModuloOrigen and ReferenciaId pair as
            // CostosAdicionales. TipoDescuento, ValorAplicado, MontoBase and MontoDescontado are
            // all stored values, with no computed column or check linking them. Estado here is a
            // boolean.
            migrationBuilder.CreateTable(
                name: "DescuentosAdicionales",
                columns: table => new
                {
                    IdDescuento = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ModuloOrigen = table.Column<string>(type: "TEXT", nullable: false),
                    ReferenciaId = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoDescuento = table.Column<string>(type: "TEXT", nullable: false),
                    ValorAplicado = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoBase = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoDescontado = table.Column<decimal>(type: "TEXT", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DescuentosAdicionales", x => x.IdDescuento);
                });

            // Empresas has no relations. It holds the tax settings TipoImpuesto,
            // PorcentajeImpuesto and ImpuestoActivo as ordinary columns, and nothing restricts how
            // many rows exist. LogoRuta is only a nullable string, so the database does not know
            // whether any file exists at that path.
            migrationBuilder.CreateTable(
                name: "Empresas",
                columns: table => new
                {
                    IdEmpresa = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    NombreComercial = table.Column<string>(type: "TEXT", nullable: false),
                    RazonSocial = table.Column<string>(type: "TEXT", nullable: true),
                    TipoDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    NumeroDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    Telefono = table.Column<string>(type: "TEXT", nullable: false),
                    Email = table.Column<string>(type: "TEXT", nullable: true),
                    Direccion = table.Column<string>(type: "TEXT", nullable: false),
                    LogoRuta = table.Column<string>(type: "TEXT", nullable: true),
                    TipoImpuesto = table.Column<string>(type: "TEXT", nullable: false),
                    PorcentajeImpuesto = table.Column<decimal>(type: "TEXT", nullable: false),
                    ImpuestoActivo = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaActualizacion = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Empresas", x => x.IdEmpresa);
                });

            // EmpresasTransporte is standalone. EnviosMercancia and CotizacionesCompra store
            // AgenciaTransporte as free text instead of a key to this table, so renaming or
            // deleting a row here changes nothing in those tables.
            migrationBuilder.CreateTable(
                name: "EmpresasTransporte",
                columns: table => new
                {
                    IdEmpresaTransporte = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", nullable: false),
                    Documento = table.Column<string>(type: "TEXT", nullable: true),
                    Telefono = table.Column<string>(type: "TEXT", nullable: true),
                    Correo = table.Column<string>(type: "TEXT", nullable: true),
                    SitioWeb = table.Column<string>(type: "TEXT", nullable: true),
                    TipoServicio = table.Column<string>(type: "TEXT", nullable: true),
                    Observaciones = table.Column<string>(type: "TEXT", nullable: true),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EmpresasTransporte", x => x.IdEmpresaTransporte);
                });

            // EnviosMercancia uses the same unchecked ModuloOrigen and ReferenciaId pair.
            // MontoTotalCostos is a stored total, so the database does not recalculate it when
            // related cost rows change. Estado here is a required string, not a boolean.
            migrationBuilder.CreateTable(
                name: "EnviosMercancia",
                columns: table => new
                {
                    IdEnvio = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ModuloOrigen = table.Column<string>(type: "TEXT", nullable: false),
                    ReferenciaId = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoEnvio = table.Column<string>(type: "TEXT", nullable: true),
                    AgenciaTransporte = table.Column<string>(type: "TEXT", nullable: true),
                    NumeroGuia = table.Column<string>(type: "TEXT", nullable: true),
                    Descripcion = table.Column<string>(type: "TEXT", nullable: true),
                    MontoTotalCostos = table.Column<decimal>(type: "TEXT", nullable: false),
                    Estado = table.Column<string>(type: "TEXT", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_EnviosMercancia", x => x.IdEnvio);
                });

            // Paises is referenced by the nullable Proveedores.IdPais. CodigoISO is required but
            // not unique. The Compras columns PaisOrigen and PaisDestino are plain text, not keys
            // to this table.
            migrationBuilder.CreateTable(
                name: "Paises",
                columns: table => new
                {
                    IdPais = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", nullable: false),
                    CodigoISO = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Paises", x => x.IdPais);
                });

            // Permisos is referenced by RolesPermisos and UsuariosPermisos, both under Cascade, so
            // deleting a permission row also removes every role and user assignment of it. Codigo
            // has no unique index.
            migrationBuilder.CreateTable(
                name: "Permisos",
                columns: table => new
                {
                    IdPermiso = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Codigo = table.Column<string>(type: "TEXT", nullable: false),
                    Descripcion = table.Column<string>(type: "TEXT", nullable: false),
                    Modulo = table.Column<string>(type: "TEXT", nullable: false),
                    Grupo = table.Column<string>(type: "TEXT", nullable: false),
                    EsEspecial = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Permisos", x => x.IdPermiso);
                });

            // PlataformasProveedores is referenced only by the nullable Proveedores.IdPlataforma,
            // which uses the builder's default delete action.
            migrationBuilder.CreateTable(
                name: "PlataformasProveedores",
                columns: table => new
                {
                    IdPlataforma = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PlataformasProveedores", x => x.IdPlataforma);
                });

            // The table name Prórrogas contains an accented ó. Raw SQL, the primary key name and
            // the drop in Down must match it byte for byte. FechaInicio and FechaFinal are
            // DateOnly values stored as TEXT. IdUsuario, ModuloOrigen and ReferenciaId are not
            // checked against any table.
            migrationBuilder.CreateTable(
                name: "Prórrogas",
                columns: table => new
                {
                    IdProrroga = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    ModuloOrigen = table.Column<string>(type: "TEXT", nullable: false),
                    ReferenciaId = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaInicio = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    FechaFinal = table.Column<DateOnly>(type: "TEXT", nullable: false),
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The primary key constraint name carries the same accent as the table name.
                    table.PrimaryKey("PK_Prórrogas", x => x.IdProrroga);
                });

            // Roles is the principal of Usuarios.IdRol under Restrict and of RolesPermisos.IdRol
            // under Cascade. A role delete therefore succeeds only when no user holds the role,
            // and it then takes its permission links with it. EsAdministrador is a separate
            // boolean from the per-user EsSuperAdmin flag.
            migrationBuilder.CreateTable(
                name: "Roles",
                columns: table => new
                {
                    IdRol = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Descripcion = table.Column<string>(type: "TEXT", nullable: false),
                    EsAdministrador = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Roles", x => x.IdRol);
                });

            // TiposDocumento is standalone. Empresas, Compras, Ventas, CotizacionesCompra and
            // CotizacionesVenta each store TipoDocumento as their own text column, so none of them
            // is bound to the rows here.
            migrationBuilder.CreateTable(
                name: "TiposDocumento",
                columns: table => new
                {
                    IdTipoDocumento = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", nullable: false),
                    Descripcion = table.Column<string>(type: "TEXT", nullable: true),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_TiposDocumento", x => x.IdTipoDocumento);
                });

            // CajaSesionesConteos is the first table that depends on another, which is why it
            // follows CajaSesiones. Moneda, Denominacion, Cantidad, TasaCambio and MontoSubtotal
            // are all stored. The database does not derive the subtotal from the others, so the
            // code that inserts a row decides it.
            migrationBuilder.CreateTable(
                name: "CajaSesionesConteos",
                columns: table => new
                {
                    IdConteo = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdSesion = table.Column<int>(type: "INTEGER", nullable: false),
                    Moneda = table.Column<string>(type: "TEXT", nullable: false),
                    Denominacion = table.Column<decimal>(type: "TEXT", nullable: false),
                    Cantidad = table.Column<int>(type: "INTEGER", nullable: false),
                    TasaCambio = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoSubtotal = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CajaSesionesConteos", x => x.IdConteo);
                    // Cascade: deleting CajaSesiones row 7 removes every conteo whose IdSesion is
                    // 7 in the same statement, so a session's counts never outlive it.
                    table.ForeignKey(
                        name: "FK_CajaSesionesConteos_CajaSesiones_IdSesion",
                        column: x => x.IdSesion,
                        principalTable: "CajaSesiones",
                        principalColumn: "IdSesion",
                        onDelete: ReferentialAction.Cascade);
                });

            // Productos requires a category. StockActual is a plain integer with no check
            // constraint, so the database neither keeps it in step with the sale, purchase or loss
            // detail tables nor stops it from going negative. Codigo is required but not unique.
            migrationBuilder.CreateTable(
                name: "Productos",
                columns: table => new
                {
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Codigo = table.Column<string>(type: "TEXT", nullable: false),
                    NombreProducto = table.Column<string>(type: "TEXT", nullable: false),
                    Descripcion = table.Column<string>(type: "TEXT", nullable: true),
                    IdCategoria = table.Column<int>(type: "INTEGER", nullable: false),
                    StockActual = table.Column<int>(type: "INTEGER", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Productos", x => x.IdProducto);
                    // Restrict: deleting a Categorias row fails while any product references it.
                    // The products must be moved to another category or deleted first.
                    table.ForeignKey(
                        name: "FK_Productos_Categorias_IdCategoria",
                        column: x => x.IdCategoria,
                        principalTable: "Categorias",
                        principalColumn: "IdCategoria",
                        onDelete: ReferentialAction.Restrict);
                });

            // Proveedores has two optional links, IdPais and IdPlataforma. A foreign supplier
            // flagged by EsExtranjero is not forced to have a country: null in either column
            // simply skips the reference check. DiasPromedioEntrega is nullable too.
            migrationBuilder.CreateTable(
                name: "Proveedores",
                columns: table => new
                {
                    IdProveedor = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Documento = table.Column<string>(type: "TEXT", nullable: false),
                    RazonSocial = table.Column<string>(type: "TEXT", nullable: false),
                    Telefono = table.Column<string>(type: "TEXT", nullable: true),
                    Correo = table.Column<string>(type: "TEXT", nullable: true),
                    Direccion = table.Column<string>(type: "TEXT", nullable: true),
                    SitioWeb = table.Column<string>(type: "TEXT", nullable: true),
                    EsExtranjero = table.Column<bool>(type: "INTEGER", nullable: false),
                    DiasPromedioEntrega = table.Column<int>(type: "INTEGER", nullable: true),
                    IdPais = table.Column<int>(type: "INTEGER", nullable: true),
                    IdPlataforma = table.Column<int>(type: "INTEGER", nullable: true),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Proveedores", x => x.IdProveedor);
                    // No onDelete is given, so the builder's default NoAction applies. SQLite
                    // refuses to delete a Paises row that is still referenced when the statement
                    // ends, rather than clearing IdPais.
                    table.ForeignKey(
                        name: "FK_Proveedores_Paises_IdPais",
                        column: x => x.IdPais,
                        principalTable: "Paises",
                        principalColumn: "IdPais");
                    // The same NoAction rule protects PlataformasProveedores rows that are still
                    // referenced by a supplier.
                    table.ForeignKey(
                        name: "FK_Proveedores_PlataformasProveedores_IdPlataforma",
                        column: x => x.IdPlataforma,
                        principalTable: "PlataformasProveedores",
                        principalColumn: "IdPlataforma");
                });

            // RolesPermisos links roles to permissions through its own surrogate key. No unique
            // index covers IdRol together with IdPermiso, so the same pair can be inserted twice,
            // and code reading it must tolerate duplicates.
            migrationBuilder.CreateTable(
                name: "RolesPermisos",
                columns: table => new
                {
                    IdRolPermiso = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdRol = table.Column<int>(type: "INTEGER", nullable: false),
                    IdPermiso = table.Column<int>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_RolesPermisos", x => x.IdRolPermiso);
                    // Cascade from Permisos: removing a permission deletes its role links.
                    table.ForeignKey(
                        name: "FK_RolesPermisos_Permisos_IdPermiso",
                        column: x => x.IdPermiso,
                        principalTable: "Permisos",
                        principalColumn: "IdPermiso",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Roles: removing a role deletes its links. That delete only
                    // happens after the Restrict from Usuarios has allowed the role to go.
                    table.ForeignKey(
                        name: "FK_RolesPermisos_Roles_IdRol",
                        column: x => x.IdRol,
                        principalTable: "Roles",
                        principalColumn: "IdRol",
                        onDelete: ReferentialAction.Cascade);
                });

            // Usuarios requires a role through IdRol. It is the principal for Compras, Ventas,
            // CotizacionesVenta, Gastos, PerdidasProductos and UsuariosPermisos. Documento is
            // required but not unique.
            migrationBuilder.CreateTable(
                name: "Usuarios",
                columns: table => new
                {
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Documento = table.Column<string>(type: "TEXT", nullable: false),
                    NombreCompleto = table.Column<string>(type: "TEXT", nullable: false),
                    Correo = table.Column<string>(type: "TEXT", nullable: true),
                    Contrasena = table.Column<string>(type: "TEXT", nullable: false),
                    IdRol = table.Column<int>(type: "INTEGER", nullable: false),
                    EsSuperAdmin = table.Column<bool>(type: "INTEGER", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Usuarios", x => x.IdUsuario);
                    // Restrict: a role cannot be removed while any user still holds it.
                    table.ForeignKey(
                        name: "FK_Usuarios_Roles_IdRol",
                        column: x => x.IdRol,
                        principalTable: "Roles",
                        principalColumn: "IdRol",
                        onDelete: ReferentialAction.Restrict);
                });

            // ImagenesProductos stores only a path per image. When the cascade from Productos
            // deletes these rows, anything RutaArchivo points to outside the database is left
            // untouched.
            migrationBuilder.CreateTable(
                name: "ImagenesProductos",
                columns: table => new
                {
                    IdImagen = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: false),
                    RutaArchivo = table.Column<string>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_ImagenesProductos", x => x.IdImagen);
                    // Cascade: deleting a product deletes all of its image rows.
                    table.ForeignKey(
                        name: "FK_ImagenesProductos_Productos_IdProducto",
                        column: x => x.IdProducto,
                        principalTable: "Productos",
                        principalColumn: "IdProducto",
                        onDelete: ReferentialAction.Cascade);
                });

            // PresentacionesProductos holds several priced packagings per product. PrecioCompra,
            // PorcentajeGanancia, PrecioVentaFijo, PrecioVentaFinal, GananciaBruta, the
            // EsPrecioPorcentaje and PrecioModificadoManualmente flags and TipoFormulaMargen are
            // all stored values. The database computes none of them from the others, so they stay
            // consistent only if the code that writes them keeps them so.
            migrationBuilder.CreateTable(
                name: "PresentacionesProductos",
                columns: table => new
                {
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: false),
                    Descripcion = table.Column<string>(type: "TEXT", nullable: false),
                    CodigoBarras = table.Column<string>(type: "TEXT", nullable: true),
                    Unidades = table.Column<int>(type: "INTEGER", nullable: false),
                    PrecioCompra = table.Column<decimal>(type: "TEXT", nullable: false),
                    EsPrecioPorcentaje = table.Column<bool>(type: "INTEGER", nullable: false),
                    PorcentajeGanancia = table.Column<decimal>(type: "TEXT", nullable: false),
                    PrecioVentaFijo = table.Column<decimal>(type: "TEXT", nullable: false),
                    PrecioVentaFinal = table.Column<decimal>(type: "TEXT", nullable: false),
                    GananciaBruta = table.Column<decimal>(type: "TEXT", nullable: false),
                    TipoFormulaMargen = table.Column<int>(type: "INTEGER", nullable: false),
                    PrecioModificadoManualmente = table.Column<bool>(type: "INTEGER", nullable: false),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PresentacionesProductos", x => x.IdPresentacion);
                    // Cascade from Productos deletes a product's presentations. The delete is
                    // still refused when any detail row references the product (Restrict) or one
                    // of the cascaded presentations, because those detail references use NoAction
                    // and are checked at the end of the statement.
                    table.ForeignKey(
                        name: "FK_PresentacionesProductos_Productos_IdProducto",
                        column: x => x.IdProducto,
                        principalTable: "Productos",
                        principalColumn: "IdProducto",
                        onDelete: ReferentialAction.Cascade);
                });

            // CotizacionesCompra is the header for DetallesCotizacionCompra and must name a
            // supplier. The shipping columns are all nullable, alongside the IncluirDatosEnvio
            // flag. PorcentajeComisionPlataforma and MontoComisionPlataforma are both stored, with
            // no computed link between them.
            migrationBuilder.CreateTable(
                name: "CotizacionesCompra",
                columns: table => new
                {
                    IdCotizacion = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdProveedor = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    NumeroDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    FechaEmision = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaVencimiento = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaAlerta = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaSalida = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaLlegadaEstimada = table.Column<DateTime>(type: "TEXT", nullable: true),
                    MontoTotalEstimado = table.Column<decimal>(type: "TEXT", nullable: false),
                    PorcentajeComisionPlataforma = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoComisionPlataforma = table.Column<decimal>(type: "TEXT", nullable: false),
                    IncluirDatosEnvio = table.Column<bool>(type: "INTEGER", nullable: false),
                    TipoEnvio = table.Column<string>(type: "TEXT", nullable: true),
                    AgenciaTransporte = table.Column<string>(type: "TEXT", nullable: true),
                    NumeroGuia = table.Column<string>(type: "TEXT", nullable: true),
                    DireccionDestino = table.Column<string>(type: "TEXT", nullable: true),
                    Estado = table.Column<string>(type: "TEXT", nullable: false),
                    Observaciones = table.Column<string>(type: "TEXT", nullable: true),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CotizacionesCompra", x => x.IdCotizacion);
                    // Restrict: a supplier with any purchase quote cannot be deleted.
                    table.ForeignKey(
                        name: "FK_CotizacionesCompra_Proveedores_IdProveedor",
                        column: x => x.IdProveedor,
                        principalTable: "Proveedores",
                        principalColumn: "IdProveedor",
                        onDelete: ReferentialAction.Restrict);
                });

            // Compras is the header for DetallesCompra and references both a supplier and a user.
            // MontoTotalFactura, MontoPagado, MontoPendiente, TotalCostosAdicionales and the
            // commission columns are independent stored decimals, so a payment has to update both
            // paid and pending amounts itself. EstadoOrden and EstadoPago are required free text.
            migrationBuilder.CreateTable(
                name: "Compras",
                columns: table => new
                {
                    IdCompra = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdProveedor = table.Column<int>(type: "INTEGER", nullable: false),
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    NumeroDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaVencimiento = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaRecepcion = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaDespacho = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaEstimadaLlegada = table.Column<DateTime>(type: "TEXT", nullable: true),
                    FechaLiquidacion = table.Column<DateTime>(type: "TEXT", nullable: true),
                    DiasEstimadosEntrega = table.Column<int>(type: "INTEGER", nullable: true),
                    EmpresaEnvio = table.Column<string>(type: "TEXT", nullable: true),
                    NumeroGuiaSeguimiento = table.Column<string>(type: "TEXT", nullable: true),
                    PaisOrigen = table.Column<string>(type: "TEXT", nullable: true),
                    PaisDestino = table.Column<string>(type: "TEXT", nullable: true),
                    EstadoOrden = table.Column<string>(type: "TEXT", nullable: false),
                    EstadoPago = table.Column<string>(type: "TEXT", nullable: false),
                    MontoTotalFactura = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoPagado = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoPendiente = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalCostosAdicionales = table.Column<decimal>(type: "TEXT", nullable: false),
                    PorcentajeComisionPlataforma = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoComisionPlataforma = table.Column<decimal>(type: "TEXT", nullable: false),
                    MetodoProrrateoPredeterminado = table.Column<string>(type: "TEXT", nullable: true),
                    Observaciones = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Compras", x => x.IdCompra);
                    // Restrict: a supplier referenced by any purchase cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Compras_Proveedores_IdProveedor",
                        column: x => x.IdProveedor,
                        principalTable: "Proveedores",
                        principalColumn: "IdProveedor",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: a user referenced by any purchase cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Compras_Usuarios_IdUsuario",
                        column: x => x.IdUsuario,
                        principalTable: "Usuarios",
                        principalColumn: "IdUsuario",
                        onDelete: ReferentialAction.Restrict);
                });

            // CotizacionesVenta allows a quote without a client, because IdCliente is nullable.
            // IdVentaReferencia is an unchecked nullable integer rather than a foreign key to
            // Ventas. NumeroComprobante is required but not unique.
            migrationBuilder.CreateTable(
                name: "CotizacionesVenta",
                columns: table => new
                {
                    IdCotizacion = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdCliente = table.Column<int>(type: "INTEGER", nullable: true),
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false),
                    NumeroComprobante = table.Column<string>(type: "TEXT", nullable: false),
                    TipoDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    FechaCotizacion = table.Column<DateTime>(type: "TEXT", nullable: false),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalDescuento = table.Column<decimal>(type: "TEXT", nullable: false),
                    ImpuestoTotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalFinal = table.Column<decimal>(type: "TEXT", nullable: false),
                    Observaciones = table.Column<string>(type: "TEXT", nullable: true),
                    Estado = table.Column<string>(type: "TEXT", nullable: false),
                    IdVentaReferencia = table.Column<int>(type: "INTEGER", nullable: true),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_CotizacionesVenta", x => x.IdCotizacion);
                    // With the default NoAction, a client referenced by any quote cannot be
                    // deleted, while quotes whose IdCliente is null carry no reference to check.
                    table.ForeignKey(
                        name: "FK_CotizacionesVenta_Clientes_IdCliente",
                        column: x => x.IdCliente,
                        principalTable: "Clientes",
                        principalColumn: "IdCliente");
                    // Restrict: a user referenced by any sales quote cannot be deleted.
                    table.ForeignKey(
                        name: "FK_CotizacionesVenta_Usuarios_IdUsuario",
                        column: x => x.IdUsuario,
                        principalTable: "Usuarios",
                        principalColumn: "IdUsuario",
                        onDelete: ReferentialAction.Restrict);
                });

            // Gastos requires an expense category and a user. IdCompra and CategoriaCostoLanded
            // are optional and not checked against Compras. The integer Tipo has no constraint on
            // its range. CostosAdicionales.IdGasto refers to this table without a foreign key.
            migrationBuilder.CreateTable(
                name: "Gastos",
                columns: table => new
                {
                    IdGasto = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdCategoria = table.Column<int>(type: "INTEGER", nullable: false),
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false),
                    Descripcion = table.Column<string>(type: "TEXT", nullable: false),
                    Tipo = table.Column<int>(type: "INTEGER", nullable: false),
                    CategoriaCostoLanded = table.Column<string>(type: "TEXT", nullable: true),
                    IdCompra = table.Column<int>(type: "INTEGER", nullable: true),
                    Estado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Gastos", x => x.IdGasto);
                    // Restrict: an expense category in use cannot be deleted. This check goes
                    // against CategoriasGastos, not Categorias.
                    table.ForeignKey(
                        name: "FK_Gastos_CategoriasGastos_IdCategoria",
                        column: x => x.IdCategoria,
                        principalTable: "CategoriasGastos",
                        principalColumn: "IdCategoria",
                        onDelete: ReferentialAction.Restrict);
                    // Restrict: a user who recorded any expense cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Gastos_Usuarios_IdUsuario",
                        column: x => x.IdUsuario,
                        principalTable: "Usuarios",
                        principalColumn: "IdUsuario",
                        onDelete: ReferentialAction.Restrict);
                });

            // PerdidasProductos is the header for DetallesPerdidaProducto. TotalArticulosPerdidos
            // and CostoTotalEstimado are stored totals that the database does not recompute when
            // detail rows change.
            migrationBuilder.CreateTable(
                name: "PerdidasProductos",
                columns: table => new
                {
                    IdPerdida = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false),
                    Motivo = table.Column<string>(type: "TEXT", nullable: false),
                    Estado = table.Column<string>(type: "TEXT", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false),
                    TotalArticulosPerdidos = table.Column<int>(type: "INTEGER", nullable: false),
                    CostoTotalEstimado = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_PerdidasProductos", x => x.IdPerdida);
                    // Restrict: a user who recorded any loss cannot be deleted.
                    table.ForeignKey(
                        name: "FK_PerdidasProductos_Usuarios_IdUsuario",
                        column: x => x.IdUsuario,
                        principalTable: "Usuarios",
                        principalColumn: "IdUsuario",
                        onDelete: ReferentialAction.Restrict);
                });

            // UsuariosPermisos keeps a boolean Otorgado for each user and permission, so a row can
            // hold either true or false rather than its mere existence carrying the meaning. As in
            // RolesPermisos, nothing prevents a second row for the same pair.
            migrationBuilder.CreateTable(
                name: "UsuariosPermisos",
                columns: table => new
                {
                    IdUsuarioPermiso = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false),
                    IdPermiso = table.Column<int>(type: "INTEGER", nullable: false),
                    Otorgado = table.Column<bool>(type: "INTEGER", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_UsuariosPermisos", x => x.IdUsuarioPermiso);
                    // Cascade from Permisos removes the per-user entries of a deleted permission.
                    table.ForeignKey(
                        name: "FK_UsuariosPermisos_Permisos_IdPermiso",
                        column: x => x.IdPermiso,
                        principalTable: "Permisos",
                        principalColumn: "IdPermiso",
                        onDelete: ReferentialAction.Cascade);
                    // Cascade from Usuarios removes a user's permission entries. The user delete
                    // itself still fails while any Restrict reference, such as a sale or a
                    // purchase, remains.
                    table.ForeignKey(
                        name: "FK_UsuariosPermisos_Usuarios_IdUsuario",
                        column: x => x.IdUsuario,
                        principalTable: "Usuarios",
                        principalColumn: "IdUsuario",
                        onDelete: ReferentialAction.Cascade);
                });

            // Ventas is the header for DetallesVenta. IdCliente is nullable, so a sale can exist
            // without a client. Subtotal, TotalDescuento, ImpuestoTotal, TotalFinal, MontoPagado
            // and MontoPendiente are all stored independently. Estado and EstadoPago are separate
            // required strings.
            migrationBuilder.CreateTable(
                name: "Ventas",
                columns: table => new
                {
                    IdVenta = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdCliente = table.Column<int>(type: "INTEGER", nullable: true),
                    IdUsuario = table.Column<int>(type: "INTEGER", nullable: false),
                    TipoDocumento = table.Column<string>(type: "TEXT", nullable: false),
                    NumeroComprobante = table.Column<string>(type: "TEXT", nullable: false),
                    FechaVenta = table.Column<DateTime>(type: "TEXT", nullable: false),
                    FechaVencimiento = table.Column<DateTime>(type: "TEXT", nullable: true),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalDescuento = table.Column<decimal>(type: "TEXT", nullable: false),
                    ImpuestoTotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    TotalFinal = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoPagado = table.Column<decimal>(type: "TEXT", nullable: false),
                    MontoPendiente = table.Column<decimal>(type: "TEXT", nullable: false),
                    EstadoPago = table.Column<string>(type: "TEXT", nullable: false),
                    Estado = table.Column<string>(type: "TEXT", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Ventas", x => x.IdVenta);
                    // With the default NoAction, a client referenced by any sale cannot be
                    // deleted.
                    table.ForeignKey(
                        name: "FK_Ventas_Clientes_IdCliente",
                        column: x => x.IdCliente,
                        principalTable: "Clientes",
                        principalColumn: "IdCliente");
                    // Restrict: a user referenced by any sale cannot be deleted.
                    table.ForeignKey(
                        name: "FK_Ventas_Usuarios_IdUsuario",
                        column: x => x.IdUsuario,
                        principalTable: "Usuarios",
                        principalColumn: "IdUsuario",
                        onDelete: ReferentialAction.Restrict);
                });

            // DetallesCotizacionCompra records quantities both per presentation and in base units,
            // through CantidadPresentacion and CantidadBaseTotal, without the database linking
            // them to Unidades. Alto, Ancho and Largo are required decimals, so inserts must
            // supply dimensions even when they are unknown.
            migrationBuilder.CreateTable(
                name: "DetallesCotizacionCompra",
                columns: table => new
                {
                    IdDetalleCotizacion = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdCotizacion = table.Column<int>(type: "INTEGER", nullable: false),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: false),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    CantidadPresentacion = table.Column<int>(type: "INTEGER", nullable: false),
                    CantidadBaseTotal = table.Column<int>(type: "INTEGER", nullable: false),
                    PrecioCompraFactura = table.Column<decimal>(type: "TEXT", nullable: false),
                    Alto = table.Column<decimal>(type: "TEXT", nullable: false),
                    Ancho = table.Column<decimal>(type: "TEXT", nullable: false),
                    Largo = table.Column<decimal>(type: "TEXT", nullable: false),
                    LinkAnuncio = table.Column<string>(type: "TEXT", nullable: true),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesCotizacionCompra", x => x.IdDetalleCotizacion);
                    // Cascade: deleting a purchase quote deletes its lines.
                    table.ForeignKey(
                        name: "FK_DetallesCotizacionCompra_CotizacionesCompra_IdCotizacion",
                        column: x => x.IdCotizacion,
                        principalTable: "CotizacionesCompra",
                        principalColumn: "IdCotizacion",
                        onDelete: ReferentialAction.Cascade);
                    // The optional presentation uses NoAction, so a presentation used by a quote
                    // line cannot be deleted, while lines with a null IdPresentacion are not
                    // checked.
                    table.ForeignKey(
                        name: "FK_DetallesCotizacionCompra_PresentacionesProductos_IdPresentacion",
                        column: x => x.IdPresentacion,
                        principalTable: "PresentacionesProductos",
                        principalColumn: "IdPresentacion");
                    // Restrict: a product used by any quote line cannot be deleted.
                    table.ForeignKey(
                        name: "FK_DetallesCotizacionCompra_Productos_IdProducto",
                        column: x => x.IdProducto,
                        principalTable: "Productos",
                        principalColumn: "IdProducto",
                        onDelete: ReferentialAction.Restrict);
                });

            // DetallesCompra keeps the invoice price plus a set of prorated cost parts and the
            // resulting unit costs (CostoLandedTotalUnitario, CostoUnitarioReal) as separate
            // stored columns. The database performs no prorating and never recalculates these when
            // CostosAdicionales change.
            migrationBuilder.CreateTable(
                name: "DetallesCompra",
                columns: table => new
                {
                    IdDetalleCompra = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdCompra = table.Column<int>(type: "INTEGER", nullable: false),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: false),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    CantidadPresentacion = table.Column<int>(type: "INTEGER", nullable: false),
                    Cantidad = table.Column<int>(type: "INTEGER", nullable: false),
                    PrecioCompraFactura = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoProrrateado = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoOrigenProrrateado = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoFleteInternacionalProrrateado = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoAduanaProrrateado = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoLocalProrrateado = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoComisionProrrateado = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoLandedTotalUnitario = table.Column<decimal>(type: "TEXT", nullable: false),
                    CostoUnitarioReal = table.Column<decimal>(type: "TEXT", nullable: false),
                    Alto = table.Column<decimal>(type: "TEXT", nullable: false),
                    Ancho = table.Column<decimal>(type: "TEXT", nullable: false),
                    Largo = table.Column<decimal>(type: "TEXT", nullable: false),
                    LinkAnuncio = table.Column<string>(type: "TEXT", nullable: true),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesCompra", x => x.IdDetalleCompra);
                    // Cascade: deleting a purchase deletes all of its lines. No other foreign key
                    // points at Compras, because Gastos.IdCompra is unchecked.
                    table.ForeignKey(
                        name: "FK_DetallesCompra_Compras_IdCompra",
                        column: x => x.IdCompra,
                        principalTable: "Compras",
                        principalColumn: "IdCompra",
                        onDelete: ReferentialAction.Cascade);
                    // NoAction on the optional presentation blocks deleting a presentation that a
                    // purchase line uses.
                    table.ForeignKey(
                        name: "FK_DetallesCompra_PresentacionesProductos_IdPresentacion",
                        column: x => x.IdPresentacion,
                        principalTable: "PresentacionesProductos",
                        principalColumn: "IdPresentacion");
                    // Restrict keeps a purchased product from being deleted.
                    table.ForeignKey(
                        name: "FK_DetallesCompra_Productos_IdProducto",
                        column: x => x.IdProducto,
                        principalTable: "Productos",
                        principalColumn: "IdProducto",
                        onDelete: ReferentialAction.Restrict);
                });

            // DetallesCotizacionVenta copies an optional DescripcionPresentacion into each line,
            // so the stored text does not change if the presentation is later renamed. Subtotal is
            // stored, not computed from Cantidad and PrecioUnitario.
            migrationBuilder.CreateTable(
                name: "DetallesCotizacionVenta",
                columns: table => new
                {
                    IdDetalleCotizacion = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdCotizacion = table.Column<int>(type: "INTEGER", nullable: false),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: false),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    DescripcionPresentacion = table.Column<string>(type: "TEXT", nullable: true),
                    CantidadPresentacion = table.Column<int>(type: "INTEGER", nullable: false),
                    Cantidad = table.Column<int>(type: "INTEGER", nullable: false),
                    PrecioUnitario = table.Column<decimal>(type: "TEXT", nullable: false),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false),
                    FechaRegistro = table.Column<DateTime>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesCotizacionVenta", x => x.IdDetalleCotizacion);
                    // Cascade: deleting a sales quote deletes its lines.
                    table.ForeignKey(
                        name: "FK_DetallesCotizacionVenta_CotizacionesVenta_IdCotizacion",
                        column: x => x.IdCotizacion,
                        principalTable: "CotizacionesVenta",
                        principalColumn: "IdCotizacion",
                        onDelete: ReferentialAction.Cascade);
                    // NoAction on the nullable presentation reference.
                    table.ForeignKey(
                        name: "FK_DetallesCotizacionVenta_PresentacionesProductos_IdPresentacion",
                        column: x => x.IdPresentacion,
                        principalTable: "PresentacionesProductos",
                        principalColumn: "IdPresentacion");
                    // Restrict on the product reference.
                    table.ForeignKey(
                        name: "FK_DetallesCotizacionVenta_Productos_IdProducto",
                        column: x => x.IdProducto,
                        principalTable: "Productos",
                        principalColumn: "IdProducto",
                        onDelete: ReferentialAction.Restrict);
                });

            // DetallesPerdidaProducto requires DescripcionPresentacion, unlike the sale and quote
            // detail tables, where it is nullable. Inserts must therefore supply text even when
            // IdPresentacion is null.
            migrationBuilder.CreateTable(
                name: "DetallesPerdidaProducto",
                columns: table => new
                {
                    IdDetallePerdida = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdPerdida = table.Column<int>(type: "INTEGER", nullable: false),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: false),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    DescripcionPresentacion = table.Column<string>(type: "TEXT", nullable: false),
                    CantidadPresentacion = table.Column<int>(type: "INTEGER", nullable: false),
                    Cantidad = table.Column<int>(type: "INTEGER", nullable: false),
                    CostoUnitario = table.Column<decimal>(type: "TEXT", nullable: false),
                    SubtotalCosto = table.Column<decimal>(type: "TEXT", nullable: false),
                    Observacion = table.Column<string>(type: "TEXT", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_DetallesPerdidaProducto", x => x.IdDetallePerdida);
                    // Cascade: deleting a loss record deletes its lines.
                    table.ForeignKey(
                        name: "FK_DetallesPerdidaProducto_PerdidasProductos_IdPerdida",
                        column: x => x.IdPerdida,
                        principalTable: "PerdidasProductos",
                        principalColumn: "IdPerdida",
                        onDelete: ReferentialAction.Cascade);
                    // NoAction on the nullable presentation reference.
                    table.ForeignKey(
                        name: "FK_DetallesPerdidaProducto_PresentacionesProductos_IdPresentacion",
                        column: x => x.IdPresentacion,
                        principalTable: "PresentacionesProductos",
                        principalColumn: "IdPresentacion");
                    // Restrict: a product with recorded losses cannot be deleted.
                    table.ForeignKey(
                        name: "FK_DetallesPerdidaProducto_Productos_IdProducto",
                        column: x => x.IdProducto,
                        principalTable: "Productos",
                        principalColumn: "IdProducto",
                        onDelete: ReferentialAction.Restrict);
                });

            // DetallesVenta has no FechaRegistro column, unlike the other detail tables, so line
            // timing comes only from the parent sale's dates.
            migrationBuilder.CreateTable(
                name: "DetallesVenta",
                columns: table => new
                {
                    IdDetalleVenta = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    IdVenta = table.Column<int>(type: "INTEGER", nullable: false),
                    IdProducto = table.Column<int>(type: "INTEGER", nullable: false),
                    IdPresentacion = table.Column<int>(type: "INTEGER", nullable: true),
                    DescripcionPresentacion = table.Column<string>(type: "TEXT", nullable: true),
                    CantidadPresentacion = table.Column<int>(type: "INTEGER", nullable: false),
                    Cantidad = table.Column<int>(type: "INTEGER", nullable: false),
                    PrecioUnitario = table.Column<decimal>(type: "TEXT", nullable: false),
                    Subtotal = table.Column<decimal>(type: "TEXT", nullable: false)
                },
                constraints: table =>
                {
                    // Every detail table follows the same shape: Cascade from its header, Restrict
                    // to Productos and NoAction to the optional presentation.
                    table.PrimaryKey("PK_DetallesVenta", x => x.IdDetalleVenta);
                    // NoAction: a presentation already sold cannot be deleted.
                    table.ForeignKey(
                        name: "FK_DetallesVenta_PresentacionesProductos_IdPresentacion",
                        column: x => x.IdPresentacion,
                        principalTable: "PresentacionesProductos",
                        principalColumn: "IdPresentacion");
                    // Restrict: a product already sold cannot be deleted.
                    table.ForeignKey(
                        name: "FK_DetallesVenta_Productos_IdProducto",
                        column: x => x.IdProducto,
                        principalTable: "Productos",
                        principalColumn: "IdProducto",
                        onDelete: ReferentialAction.Restrict);
                    // Cascade: deleting a sale deletes its lines.
                    table.ForeignKey(
                        name: "FK_DetallesVenta_Ventas_IdVenta",
                        column: x => x.IdVenta,
                        principalTable: "Ventas",
                        principalColumn: "IdVenta",
                        onDelete: ReferentialAction.Cascade);
                });

            // SQLite does not index foreign key columns on its own. Each CreateIndex below covers
            // one foreign key column, so joins and the lookups SQLite makes to enforce Cascade,
            // Restrict and NoAction on a parent delete avoid scanning the whole child table. None
            // of them is unique.
            migrationBuilder.CreateIndex(
                name: "IX_CajaSesionesConteos_IdSesion",
                table: "CajaSesionesConteos",
                column: "IdSesion");

            migrationBuilder.CreateIndex(
                name: "IX_Compras_IdProveedor",
                table: "Compras",
                column: "IdProveedor");

            migrationBuilder.CreateIndex(
                name: "IX_Compras_IdUsuario",
                table: "Compras",
                column: "IdUsuario");

            migrationBuilder.CreateIndex(
                name: "IX_CotizacionesCompra_IdProveedor",
                table: "CotizacionesCompra",
                column: "IdProveedor");

            migrationBuilder.CreateIndex(
                name: "IX_CotizacionesVenta_IdCliente",
                table: "CotizacionesVenta",
                column: "IdCliente");

            migrationBuilder.CreateIndex(
                name: "IX_CotizacionesVenta_IdUsuario",
                table: "CotizacionesVenta",
                column: "IdUsuario");

            // This index is used both to load a purchase's lines and to find the rows that the
            // Cascade from Compras deletes.
            migrationBuilder.CreateIndex(
                name: "IX_DetallesCompra_IdCompra",
                table: "DetallesCompra",
                column: "IdCompra");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesCompra_IdPresentacion",
                table: "DetallesCompra",
                column: "IdPresentacion");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesCompra_IdProducto",
                table: "DetallesCompra",
                column: "IdProducto");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesCotizacionCompra_IdCotizacion",
                table: "DetallesCotizacionCompra",
                column: "IdCotizacion");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesCotizacionCompra_IdPresentacion",
                table: "DetallesCotizacionCompra",
                column: "IdPresentacion");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesCotizacionCompra_IdProducto",
                table: "DetallesCotizacionCompra",
                column: "IdProducto");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesCotizacionVenta_IdCotizacion",
                table: "DetallesCotizacionVenta",
                column: "IdCotizacion");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesCotizacionVenta_IdPresentacion",
                table: "DetallesCotizacionVenta",
                column: "IdPresentacion");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesCotizacionVenta_IdProducto",
                table: "DetallesCotizacionVenta",
                column: "IdProducto");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesPerdidaProducto_IdPerdida",
                table: "DetallesPerdidaProducto",
                column: "IdPerdida");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesPerdidaProducto_IdPresentacion",
                table: "DetallesPerdidaProducto",
                column: "IdPresentacion");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesPerdidaProducto_IdProducto",
                table: "DetallesPerdidaProducto",
                column: "IdProducto");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesVenta_IdPresentacion",
                table: "DetallesVenta",
                column: "IdPresentacion");

            migrationBuilder.CreateIndex(
                name: "IX_DetallesVenta_IdProducto",
                table: "DetallesVenta",
                column: "IdProducto");

            // This index serves the Cascade from Ventas and the loading of a sale's lines.
            migrationBuilder.CreateIndex(
                name: "IX_DetallesVenta_IdVenta",
                table: "DetallesVenta",
                column: "IdVenta");

            migrationBuilder.CreateIndex(
                name: "IX_Gastos_IdCategoria",
                table: "Gastos",
                column: "IdCategoria");

            migrationBuilder.CreateIndex(
                name: "IX_Gastos_IdUsuario",
                table: "Gastos",
                column: "IdUsuario");

            migrationBuilder.CreateIndex(
                name: "IX_ImagenesProductos_IdProducto",
                table: "ImagenesProductos",
                column: "IdProducto");

            migrationBuilder.CreateIndex(
                name: "IX_PerdidasProductos_IdUsuario",
                table: "PerdidasProductos",
                column: "IdUsuario");

            // Product deletes cascade through this index to find the presentations to remove.
            migrationBuilder.CreateIndex(
                name: "IX_PresentacionesProductos_IdProducto",
                table: "PresentacionesProductos",
                column: "IdProducto");

            migrationBuilder.CreateIndex(
                name: "IX_Productos_IdCategoria",
                table: "Productos",
                column: "IdCategoria");

            migrationBuilder.CreateIndex(
                name: "IX_Proveedores_IdPais",
                table: "Proveedores",
                column: "IdPais");

            migrationBuilder.CreateIndex(
                name: "IX_Proveedores_IdPlataforma",
                table: "Proveedores",
                column: "IdPlataforma");

            // RolesPermisos gets two single-column indexes, not one composite index, and neither
            // stops a duplicate pair.
            migrationBuilder.CreateIndex(
                name: "IX_RolesPermisos_IdPermiso",
                table: "RolesPermisos",
                column: "IdPermiso");

            migrationBuilder.CreateIndex(
                name: "IX_RolesPermisos_IdRol",
                table: "RolesPermisos",
                column: "IdRol");

            migrationBuilder.CreateIndex(
                name: "IX_Usuarios_IdRol",
                table: "Usuarios",
                column: "IdRol");

            migrationBuilder.CreateIndex(
                name: "IX_UsuariosPermisos_IdPermiso",
                table: "UsuariosPermisos",
                column: "IdPermiso");

            migrationBuilder.CreateIndex(
                name: "IX_UsuariosPermisos_IdUsuario",
                table: "UsuariosPermisos",
                column: "IdUsuario");

            // IdCliente is nullable. SQLite still keeps null entries in the index, so sales
            // without a client are stored in it too.
            migrationBuilder.CreateIndex(
                name: "IX_Ventas_IdCliente",
                table: "Ventas",
                column: "IdCliente");

            migrationBuilder.CreateIndex(
                name: "IX_Ventas_IdUsuario",
                table: "Ventas",
                column: "IdUsuario");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // SQLite drops a table's indexes and constraints together with the table, so Down
            // needs no DropIndex calls. Detail and link tables go first, so that no table is
            // dropped while another still references it.
            migrationBuilder.DropTable(
                name: "CajaSesionesConteos");

            migrationBuilder.DropTable(
                name: "ConfiguracionesImpresoras");

            migrationBuilder.DropTable(
                name: "CostosAdicionales");

            migrationBuilder.DropTable(
                name: "CostosEnvio");

            migrationBuilder.DropTable(
                name: "DescuentosAdicionales");

            migrationBuilder.DropTable(
                name: "DetallesCompra");

            migrationBuilder.DropTable(
                name: "DetallesCotizacionCompra");

            migrationBuilder.DropTable(
                name: "DetallesCotizacionVenta");

            migrationBuilder.DropTable(
                name: "DetallesPerdidaProducto");

            migrationBuilder.DropTable(
                name: "DetallesVenta");

            migrationBuilder.DropTable(
                name: "Empresas");

            migrationBuilder.DropTable(
                name: "EmpresasTransporte");

            migrationBuilder.DropTable(
                name: "Gastos");

            migrationBuilder.DropTable(
                name: "ImagenesProductos");

            // Prórrogas must be spelled with the same accented ó used in Up, or SQLite will look
            // for a different table.
            migrationBuilder.DropTable(
                name: "Prórrogas");

            migrationBuilder.DropTable(
                name: "RolesPermisos");

            migrationBuilder.DropTable(
                name: "TiposDocumento");

            migrationBuilder.DropTable(
                name: "UsuariosPermisos");

            // CajaSesiones is dropped only after CajaSesionesConteos, which referenced it, is
            // already gone.
            migrationBuilder.DropTable(
                name: "CajaSesiones");

            migrationBuilder.DropTable(
                name: "ConceptosCostos");

            migrationBuilder.DropTable(
                name: "EnviosMercancia");

            migrationBuilder.DropTable(
                name: "CotizacionesCompra");

            migrationBuilder.DropTable(
                name: "CotizacionesVenta");

            migrationBuilder.DropTable(
                name: "PerdidasProductos");

            // PresentacionesProductos is dropped only after all four detail tables that reference
            // it.
            migrationBuilder.DropTable(
                name: "PresentacionesProductos");

            migrationBuilder.DropTable(
                name: "Ventas");

            migrationBuilder.DropTable(
                name: "CategoriasGastos");

            // Compras is dropped after DetallesCompra and before Proveedores and Usuarios, which
            // it references.
            migrationBuilder.DropTable(
                name: "Compras");

            migrationBuilder.DropTable(
                name: "Permisos");

            // Productos is dropped after its presentations, images and every detail table, and
            // before Categorias.
            migrationBuilder.DropTable(
                name: "Productos");

            migrationBuilder.DropTable(
                name: "Clientes");

            // Proveedores is dropped after Compras and CotizacionesCompra, and before Paises and
            // PlataformasProveedores.
            migrationBuilder.DropTable(
                name: "Proveedores");

            // Usuarios is dropped after every table that referenced it and before Roles.
            migrationBuilder.DropTable(
                name: "Usuarios");

            migrationBuilder.DropTable(
                name: "Categorias");

            migrationBuilder.DropTable(
                name: "Paises");

            migrationBuilder.DropTable(
                name: "PlataformasProveedores");

            // Roles is the last table dropped, after both Usuarios and RolesPermisos, which
            // referenced it.
            migrationBuilder.DropTable(
                name: "Roles");
        }
    }
}
