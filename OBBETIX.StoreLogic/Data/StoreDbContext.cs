/*
 * Entity Framework Core context that exposes one set per entity. In OnModelCreating it first pins
 * each entity to a fixed table name and primary key, then wires the navigation relationships whose
 * foreign keys are named explicitly. Delete behavior is set to Restrict on links to master rows
 * and otherwise left to EF's defaults. Provider and connection settings arrive through the
 * constructor's options, so the class opens nothing itself.
 */
using Microsoft.EntityFrameworkCore;
using OBBETIX.StoreLogic.Entities.Abastecimiento;
using OBBETIX.StoreLogic.Entities.Comercial;
using OBBETIX.StoreLogic.Entities.Finanzas;
using OBBETIX.StoreLogic.Entities.Inventario;
using OBBETIX.StoreLogic.Entities.Logistica;
using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.StoreLogic.Data;

/// <summary>
/// Contexto local de OBBETIX. Formas de pago y movimientos financieros viven en las tablas de
/// ZenvaRa.Finanzas, en el mismo archivo SQLite.
/// </summary>
public class StoreDbContext : DbContext
{
    /// <summary>
    /// All provider and connection settings come in the options, which are handed to the base
    /// DbContext.
    /// </summary>
    public StoreDbContext(DbContextOptions<StoreDbContext> options) : base(options)
    {
    }

    // Inventario
    public DbSet<Producto> Productos => Set<Producto>();
    /// <summary>
    /// Each set property calls Set&lt;T&gt;() on access and returns the context's set for that
    /// type, so no field has to be kept in sync.
    /// </summary>
    public DbSet<Categoria> Categorias => Set<Categoria>();
    public DbSet<PresentacionProducto> PresentacionesProductos => Set<PresentacionProducto>();
    public DbSet<ImagenProducto> ImagenesProductos => Set<ImagenProducto>();
    public DbSet<PerdidaProducto> PerdidasProductos => Set<PerdidaProducto>();
    public DbSet<DetallePerdidaProducto> DetallesPerdidaProducto => Set<DetallePerdidaProducto>();

    // Comercial
    public DbSet<Cliente> Clientes => Set<Cliente>();
    public DbSet<Venta> Ventas => Set<Venta>();
    public DbSet<DetalleVenta> DetallesVenta => Set<DetalleVenta>();
    public DbSet<CotizacionVenta> CotizacionesVenta => Set<CotizacionVenta>();
    public DbSet<DetalleCotizacionVenta> DetallesCotizacionVenta => Set<DetalleCotizacionVenta>();
    public DbSet<DescuentoAdicional> DescuentosAdicionales => Set<DescuentoAdicional>();
    /// <summary>
    /// The property keeps the accented spelling Prórrogas while the entity class is Prorroga, and
    /// queries use the property name.
    /// </summary>
    public DbSet<Prorroga> Prórrogas => Set<Prorroga>();
    public DbSet<TipoDocumento> TiposDocumento => Set<TipoDocumento>();
    public DbSet<Proveedor> Proveedores => Set<Proveedor>();

    // Abastecimiento y logística
    public DbSet<Compra> Compras => Set<Compra>();
    public DbSet<DetalleCompra> DetallesCompra => Set<DetalleCompra>();
    public DbSet<CotizacionCompra> CotizacionesCompra => Set<CotizacionCompra>();
    public DbSet<DetalleCotizacionCompra> DetallesCotizacionCompra => Set<DetalleCotizacionCompra>();
    public DbSet<CostoAdicional> CostosAdicionales => Set<CostoAdicional>();
    public DbSet<ConceptoCosto> ConceptosCostos => Set<ConceptoCosto>();
    public DbSet<PlataformaProveedor> PlataformasProveedores => Set<PlataformaProveedor>();
    public DbSet<EnvioMercancia> EnviosMercancia => Set<EnvioMercancia>();
    public DbSet<EmpresaTransporte> EmpresasTransporte => Set<EmpresaTransporte>();

    // Seguridad y configuración
    public DbSet<Usuario> Usuarios => Set<Usuario>();
    public DbSet<Rol> Roles => Set<Rol>();
    public DbSet<Permiso> Permisos => Set<Permiso>();
    public DbSet<RolPermiso> RolesPermisos => Set<RolPermiso>();
    public DbSet<UsuarioPermiso> UsuariosPermisos => Set<UsuarioPermiso>();
    public DbSet<Empresa> Empresas => Set<Empresa>();
    public DbSet<Pais> Paises => Set<Pais>();
    public DbSet<ConfiguracionImpresora> ConfiguracionesImpresoras => Set<ConfiguracionImpresora>();

    // Finanzas
    public DbSet<CategoriaGasto> CategoriasGastos => Set<CategoriaGasto>();
    public DbSet<Gasto> Gastos => Set<Gasto>();
    public DbSet<CajaSesion> CajaSesiones => Set<CajaSesion>();
    public DbSet<CajaSesionConteo> CajaSesionesConteos => Set<CajaSesionConteo>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        // Calls the base first, so the mappings that follow are applied after it.
        base.OnModelCreating(modelBuilder);

        // Keys are declared explicitly because EF's key convention only finds properties named Id
        // or type name plus Id, and these use an Id prefix such as IdProducto. Without HasKey,
        // building the model would fail for these types. ToTable fixes each table name, so
        // renaming a set property does not rename the table.
        modelBuilder.Entity<Producto>().ToTable("Productos").HasKey(x => x.IdProducto);
        modelBuilder.Entity<Categoria>().ToTable("Categorias").HasKey(x => x.IdCategoria);
        modelBuilder.Entity<PresentacionProducto>().ToTable("PresentacionesProductos").HasKey(x => x.IdPresentacion);
        modelBuilder.Entity<ImagenProducto>().ToTable("ImagenesProductos").HasKey(x => x.IdImagen);
        modelBuilder.Entity<PerdidaProducto>().ToTable("PerdidasProductos").HasKey(x => x.IdPerdida);
        modelBuilder.Entity<DetallePerdidaProducto>().ToTable("DetallesPerdidaProducto").HasKey(x => x.IdDetallePerdida);

        modelBuilder.Entity<Cliente>().ToTable("Clientes").HasKey(x => x.IdCliente);
        modelBuilder.Entity<Venta>().ToTable("Ventas").HasKey(x => x.IdVenta);
        modelBuilder.Entity<DetalleVenta>().ToTable("DetallesVenta").HasKey(x => x.IdDetalleVenta);
        modelBuilder.Entity<CotizacionVenta>().ToTable("CotizacionesVenta").HasKey(x => x.IdCotizacion);
        modelBuilder.Entity<DetalleCotizacionVenta>().ToTable("DetallesCotizacionVenta").HasKey(x => x.IdDetalleCotizacion);
        modelBuilder.Entity<DescuentoAdicional>().ToTable("DescuentosAdicionales").HasKey(x => x.IdDescuento);
        // Maps to the accented table name Prórrogas, so the database table must use that exact
        // spelling.
        modelBuilder.Entity<Prorroga>().ToTable("Prórrogas").HasKey(x => x.IdProrroga);
        modelBuilder.Entity<TipoDocumento>().ToTable("TiposDocumento").HasKey(x => x.IdTipoDocumento);
        modelBuilder.Entity<Proveedor>().ToTable("Proveedores").HasKey(x => x.IdProveedor);

        modelBuilder.Entity<Compra>().ToTable("Compras").HasKey(x => x.IdCompra);
        modelBuilder.Entity<DetalleCompra>().ToTable("DetallesCompra").HasKey(x => x.IdDetalleCompra);
        // CotizacionVenta also uses IdCotizacion as its key, but the two live in separate tables,
        // so equal numbers in each refer to different quotes.
        modelBuilder.Entity<CotizacionCompra>().ToTable("CotizacionesCompra").HasKey(x => x.IdCotizacion);
        modelBuilder.Entity<DetalleCotizacionCompra>().ToTable("DetallesCotizacionCompra").HasKey(x => x.IdDetalleCotizacion);
        modelBuilder.Entity<CostoAdicional>().ToTable("CostosAdicionales").HasKey(x => x.IdCostoAdicional);
        modelBuilder.Entity<ConceptoCosto>().ToTable("ConceptosCostos").HasKey(x => x.IdConcepto);
        modelBuilder.Entity<PlataformaProveedor>().ToTable("PlataformasProveedores").HasKey(x => x.IdPlataforma);
        modelBuilder.Entity<EnvioMercancia>().ToTable("EnviosMercancia").HasKey(x => x.IdEnvio);
        modelBuilder.Entity<EmpresaTransporte>().ToTable("EmpresasTransporte").HasKey(x => x.IdEmpresaTransporte);

        modelBuilder.Entity<Usuario>().ToTable("Usuarios").HasKey(x => x.IdUsuario);
        modelBuilder.Entity<Rol>().ToTable("Roles").HasKey(x => x.IdRol);
        modelBuilder.Entity<Permiso>().ToTable("Permisos").HasKey(x => x.IdPermiso);
        modelBuilder.Entity<RolPermiso>().ToTable("RolesPermisos").HasKey(x => x.IdRolPermiso);
        modelBuilder.Entity<UsuarioPermiso>().ToTable("UsuariosPermisos").HasKey(x => x.IdUsuarioPermiso);
        modelBuilder.Entity<Empresa>().ToTable("Empresas").HasKey(x => x.IdEmpresa);
        modelBuilder.Entity<Pais>().ToTable("Paises").HasKey(x => x.IdPais);
        modelBuilder.Entity<ConfiguracionImpresora>().ToTable("ConfiguracionesImpresoras").HasKey(x => x.IdConfiguracionImpresora);

        // CategoriaGasto reuses the key name IdCategoria, the same as Categoria, in its own table.
        modelBuilder.Entity<CategoriaGasto>().ToTable("CategoriasGastos").HasKey(x => x.IdCategoria);
        modelBuilder.Entity<Gasto>().ToTable("Gastos").HasKey(x => x.IdGasto);
        modelBuilder.Entity<CajaSesion>().ToTable("CajaSesiones").HasKey(x => x.IdSesion);
        modelBuilder.Entity<CajaSesionConteo>().ToTable("CajaSesionesConteos").HasKey(x => x.IdConteo);

        // Relaciones cuyo nombre de clave no sigue la convención de EF. Los maestros (usuario,
        // producto, proveedor, categoría, rol) no se borran mientras algo los referencia.
        modelBuilder.Entity<Producto>().HasOne(x => x.Categoria).WithMany(x => x.Productos).HasForeignKey(x => x.IdCategoria).OnDelete(DeleteBehavior.Restrict);
        // Relationships without OnDelete take EF's default, which depends on the foreign key's
        // nullability: Cascade for a required key and ClientSetNull for an optional one.
        modelBuilder.Entity<PresentacionProducto>().HasOne(x => x.Producto).WithMany(x => x.Presentaciones).HasForeignKey(x => x.IdProducto);
        modelBuilder.Entity<ImagenProducto>().HasOne(x => x.Producto).WithMany(x => x.Imagenes).HasForeignKey(x => x.IdProducto);
        modelBuilder.Entity<PerdidaProducto>().HasOne(x => x.Usuario).WithMany().HasForeignKey(x => x.IdUsuario).OnDelete(DeleteBehavior.Restrict);
        // WithMany(x => x.Detalles) names the inverse collection, so a loss can load its detail
        // rows. Links written with an empty WithMany() give the master no collection back to the
        // rows.
        modelBuilder.Entity<DetallePerdidaProducto>().HasOne(x => x.Perdida).WithMany(x => x.Detalles).HasForeignKey(x => x.IdPerdida);
        modelBuilder.Entity<DetallePerdidaProducto>().HasOne(x => x.Producto).WithMany().HasForeignKey(x => x.IdProducto).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<DetallePerdidaProducto>().HasOne(x => x.Presentacion).WithMany().HasForeignKey(x => x.IdPresentacion);

        modelBuilder.Entity<Venta>().HasOne(x => x.Cliente).WithMany().HasForeignKey(x => x.IdCliente);
        modelBuilder.Entity<Venta>().HasOne(x => x.Usuario).WithMany().HasForeignKey(x => x.IdUsuario).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<DetalleVenta>().HasOne(x => x.Venta).WithMany(x => x.Detalles).HasForeignKey(x => x.IdVenta);
        modelBuilder.Entity<DetalleVenta>().HasOne(x => x.Producto).WithMany().HasForeignKey(x => x.IdProducto).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<DetalleVenta>().HasOne(x => x.Presentacion).WithMany().HasForeignKey(x => x.IdPresentacion);
        // CotizacionVenta.IdCliente is a nullable int, so this relationship is optional. Its EF
        // default, ClientSetNull, clears the key only on quotes already loaded in the context when
        // a client is deleted.
        modelBuilder.Entity<CotizacionVenta>().HasOne(x => x.Cliente).WithMany().HasForeignKey(x => x.IdCliente);
        modelBuilder.Entity<CotizacionVenta>().HasOne(x => x.Usuario).WithMany().HasForeignKey(x => x.IdUsuario).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<DetalleCotizacionVenta>().HasOne(x => x.Cotizacion).WithMany(x => x.Detalles).HasForeignKey(x => x.IdCotizacion);
        modelBuilder.Entity<DetalleCotizacionVenta>().HasOne(x => x.Producto).WithMany().HasForeignKey(x => x.IdProducto).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<DetalleCotizacionVenta>().HasOne(x => x.Presentacion).WithMany().HasForeignKey(x => x.IdPresentacion);
        // The supplier's country and platform links have no OnDelete, so their behavior follows
        // EF's defaults for the nullability of IdPais and IdPlataforma.
        modelBuilder.Entity<Proveedor>().HasOne(x => x.Pais).WithMany().HasForeignKey(x => x.IdPais);
        modelBuilder.Entity<Proveedor>().HasOne(x => x.Plataforma).WithMany().HasForeignKey(x => x.IdPlataforma);

        modelBuilder.Entity<Compra>().HasOne(x => x.Proveedor).WithMany().HasForeignKey(x => x.IdProveedor).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<Compra>().HasOne(x => x.Usuario).WithMany().HasForeignKey(x => x.IdUsuario).OnDelete(DeleteBehavior.Restrict);
        // DetalleCompra.IdCompra is a non-nullable int, so this relationship is required, and with
        // no OnDelete EF cascades: deleting a Compra deletes its lines.
        modelBuilder.Entity<DetalleCompra>().HasOne(x => x.Compra).WithMany(x => x.Detalles).HasForeignKey(x => x.IdCompra);
        modelBuilder.Entity<DetalleCompra>().HasOne(x => x.Producto).WithMany().HasForeignKey(x => x.IdProducto).OnDelete(DeleteBehavior.Restrict);
        // IdPresentacion is nullable on DetalleCompra, so the presentation is optional and a line
        // can exist without one.
        modelBuilder.Entity<DetalleCompra>().HasOne(x => x.Presentacion).WithMany().HasForeignKey(x => x.IdPresentacion);
        modelBuilder.Entity<CotizacionCompra>().HasOne(x => x.Proveedor).WithMany().HasForeignKey(x => x.IdProveedor).OnDelete(DeleteBehavior.Restrict);
        // The same pattern applies here: IdCotizacion is non-nullable on DetalleCotizacionCompra,
        // so deleting a CotizacionCompra cascades to its lines.
        modelBuilder.Entity<DetalleCotizacionCompra>().HasOne(x => x.Cotizacion).WithMany(x => x.Detalles).HasForeignKey(x => x.IdCotizacion);
        modelBuilder.Entity<DetalleCotizacionCompra>().HasOne(x => x.Producto).WithMany().HasForeignKey(x => x.IdProducto).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<DetalleCotizacionCompra>().HasOne(x => x.Presentacion).WithMany().HasForeignKey(x => x.IdPresentacion);

        modelBuilder.Entity<Usuario>().HasOne(x => x.Rol).WithMany().HasForeignKey(x => x.IdRol).OnDelete(DeleteBehavior.Restrict);
        // RolPermiso and UsuarioPermiso are join rows with their own keys. The role and user sides
        // name their collections, and the Permiso side has none.
        modelBuilder.Entity<RolPermiso>().HasOne(x => x.Rol).WithMany(x => x.Permisos).HasForeignKey(x => x.IdRol);
        modelBuilder.Entity<RolPermiso>().HasOne(x => x.Permiso).WithMany().HasForeignKey(x => x.IdPermiso);
        modelBuilder.Entity<UsuarioPermiso>().HasOne(x => x.Usuario).WithMany(x => x.PermisosPersonalizados).HasForeignKey(x => x.IdUsuario);
        modelBuilder.Entity<UsuarioPermiso>().HasOne(x => x.Permiso).WithMany().HasForeignKey(x => x.IdPermiso);

        modelBuilder.Entity<Gasto>().HasOne(x => x.Categoria).WithMany().HasForeignKey(x => x.IdCategoria).OnDelete(DeleteBehavior.Restrict);
        modelBuilder.Entity<Gasto>().HasOne(x => x.Usuario).WithMany().HasForeignKey(x => x.IdUsuario).OnDelete(DeleteBehavior.Restrict);
        // This is the last relationship set here. CostoAdicional, ConceptoCosto,
        // DescuentoAdicional, TipoDocumento, EnvioMercancia, EmpresaTransporte, Empresa and
        // ConfiguracionImpresora get a table and key but no relationship in this method.
        modelBuilder.Entity<CajaSesionConteo>().HasOne(x => x.Sesion).WithMany(x => x.Conteos).HasForeignKey(x => x.IdSesion);
    }
}
