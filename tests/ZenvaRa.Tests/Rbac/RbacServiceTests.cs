/*
 * Tests the role-based access service over an in-memory store: roles, permissions, users and
 * per-user overrides, with an administrator role passing every check. It also covers the rules
 * that block deleting a role in use and creating a user with a repeated document. A last test
 * covers the permission catalog registry, which merges definitions from several module providers.
 */
using Microsoft.Extensions.DependencyInjection;
using OBBETIX.Desktop.Services.Seguridad;
using ZenvaRa.Rbac.Shared;
using ZenvaRa.Rbac.Shared.DTOs;
using ZenvaRa.Rbac.Shared.Ports;
using ZenvaRa.Rbac.Shared.Services;

using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Rbac;

public class RbacServiceTests
{
    /// <summary>
    /// Adds the access services and the store-backed repository to the store's service collection,
    /// then resolves the service from a new scope, so each test gets one service over its own
    /// store.
    /// </summary>
    private static IRbacService CrearServicio(StoreEnMemoria store)
    {
        store.Servicios.AddRbac();
        store.Servicios.AddScoped<IRbacRepository, StoreRbacRepository>();
        return store.Servicios.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IRbacService>();
    }

    [Fact]
    public async Task Usuario_con_rol_ve_los_permisos_del_rol_el_override_gana_y_el_admin_ve_todo()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        var rbac = CrearServicio(store);
        var cajero = await rbac.CrearRolAsync(new CrearRolDto { Nombre = "Cajero" });
        var admin = await rbac.CrearRolAsync(new CrearRolDto { Nombre = "Admin", EsAdministrador = true });
        var vender = await rbac.CrearPermisoAsync(new CrearPermisoDto { Codigo = "ventas.crear", Modulo = "ventas" });
        var cerrar = await rbac.CrearPermisoAsync(new CrearPermisoDto { Codigo = "caja.cerrar", Modulo = "caja" });
        await rbac.EstablecerPermisosRolAsync(cajero.IdRol, new List<int> { vender.IdPermiso });

        var ana = await rbac.CrearUsuarioAsync(new CrearUsuarioDto { Documento = "v1", NombreCompleto = "Ana", Contrasena = "x", IdRol = cajero.IdRol });
        var jefe = await rbac.CrearUsuarioAsync(new CrearUsuarioDto { Documento = "v2", NombreCompleto = "Jefe", Contrasena = "x", IdRol = admin.IdRol });
        // Reads the password column directly, looking the user up as V1 although it was created as
        // v1. The stored value must differ from the plain password and still verify against it.
        var guardada = (string)new Microsoft.Data.Sqlite.SqliteCommand("SELECT Contrasena FROM Usuarios WHERE Documento = 'V1'", store.Conexion).ExecuteScalar()!;
        Assert.True(guardada != "x" && ContrasenaHasher.Verificar("x", guardada));

        Assert.Equal("Cajero", (await rbac.ObtenerUsuariosAsync()).Single(u => u.IdUsuario == ana.IdUsuario).NombreRol);
        // Permission codes match regardless of case: the permission was created as ventas.crear
        // and is checked as VENTAS.CREAR.
        Assert.True(await rbac.TienePermisoAsync(ana.IdUsuario, "VENTAS.CREAR"));
        Assert.False(await rbac.TienePermisoAsync(ana.IdUsuario, "CAJA.CERRAR"));
        // The administrator role passes even though no permission was assigned to it.
        Assert.True(await rbac.TienePermisoAsync(jefe.IdUsuario, "CAJA.CERRAR"));

        // A granting override adds a permission the role lacks, and a denying override removes one
        // the role has.
        await rbac.EstablecerOverrideAsync(ana.IdUsuario, cerrar.IdPermiso, true);
        await rbac.EstablecerOverrideAsync(ana.IdUsuario, vender.IdPermiso, false);
        Assert.True(await rbac.TienePermisoAsync(ana.IdUsuario, "CAJA.CERRAR"));
        Assert.False(await rbac.TienePermisoAsync(ana.IdUsuario, "VENTAS.CREAR"));
    }

    [Fact]
    public async Task No_se_elimina_un_rol_con_usuarios_ni_se_repite_un_documento()
    {
        await using var store = await StoreEnMemoria.CrearAsync();
        var rbac = CrearServicio(store);
        var rol = await rbac.CrearRolAsync(new CrearRolDto { Nombre = "Cajero" });
        await rbac.CrearUsuarioAsync(new CrearUsuarioDto { Documento = "v1", NombreCompleto = "Ana", Contrasena = "x", IdRol = rol.IdRol });

        // The role still has a user, so deleting it throws.
        await Assert.ThrowsAsync<InvalidOperationException>(() => rbac.EliminarRolAsync(rol.IdRol));
        // This document differs from v1 only by spaces and case, and it is still treated as a
        // duplicate.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            rbac.CrearUsuarioAsync(new CrearUsuarioDto { Documento = " V1 ", NombreCompleto = "Otra", Contrasena = "y", IdRol = rol.IdRol }));
    }

    [Fact]
    public void Catalogo_de_permisos_toma_el_primer_codigo_y_el_area_del_proveedor()
    {
        // Both providers declare the same permission code in different case.
        var registro = new PermisosCatalogRegistry(new IModuloPermisosProvider[]
        {
            new Proveedor("CAJA", AreaModulo.Administracion, new ModuloPermisoDefinition("CAJA.ABRIR", "CAJA", "Sesion", "Abrir")),
            new Proveedor("OTRO", AreaModulo.Pos, new ModuloPermisoDefinition("caja.abrir", "OTRO", "x", "Repetido"))
        });

        // Only one definition is kept, and it is the first provider's, with that provider's module
        // and area.
        var def = Assert.Single(registro.ObtenerCatalogoCompleto());
        Assert.Equal(("CAJA", AreaModulo.Administracion), (def.Modulo, def.Area));
        // The second module still exists, matched ignoring spaces and case, even though its only
        // permission was dropped.
        Assert.True(registro.ModuloExiste(" otro "));
    }

    /// <summary>
    /// A minimal provider whose name is its code, with an empty icon and the permissions passed in.
    /// </summary>
    private sealed record Proveedor(string CodigoModulo, AreaModulo Area, params ModuloPermisoDefinition[] Permisos) : IModuloPermisosProvider
    {
        public string NombreModulo => CodigoModulo;
        public string IconoModulo => string.Empty;
        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos() => Permisos;
    }
}
