using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Rbac.Shared;
using ZenvaRa.Rbac.Shared.DTOs;
using ZenvaRa.Rbac.Shared.Entities;
using ZenvaRa.Rbac.Shared.Ports;
using ZenvaRa.Rbac.Shared.Services;

namespace ZenvaRa.Tests.Rbac;

public class RbacServiceTests
{
    private static IRbacService CrearServicio(FakeRbacRepository repo)
    {
        var services = new ServiceCollection();
        services.AddRbac();
        services.AddSingleton<IRbacRepository>(repo);
        return services.BuildServiceProvider().CreateScope().ServiceProvider.GetRequiredService<IRbacService>();
    }

    [Fact]
    public async Task Usuario_con_rol_ve_los_permisos_del_rol_el_override_gana_y_el_admin_ve_todo()
    {
        var rbac = CrearServicio(new FakeRbacRepository());
        var cajero = await rbac.CrearRolAsync(new CrearRolDto { Nombre = "Cajero" });
        var admin = await rbac.CrearRolAsync(new CrearRolDto { Nombre = "Admin", EsAdministrador = true });
        var vender = await rbac.CrearPermisoAsync(new CrearPermisoDto { Codigo = "ventas.crear", Modulo = "ventas" });
        var cerrar = await rbac.CrearPermisoAsync(new CrearPermisoDto { Codigo = "caja.cerrar", Modulo = "caja" });
        await rbac.EstablecerPermisosRolAsync(cajero.IdRol, new List<int> { vender.IdPermiso });

        var ana = await rbac.CrearUsuarioAsync(new CrearUsuarioDto { Documento = "v1", NombreCompleto = "Ana", Contrasena = "x", IdRol = cajero.IdRol });
        var jefe = await rbac.CrearUsuarioAsync(new CrearUsuarioDto { Documento = "v2", NombreCompleto = "Jefe", Contrasena = "x", IdRol = admin.IdRol });

        Assert.Equal("Cajero", (await rbac.ObtenerUsuariosAsync()).Single(u => u.IdUsuario == ana.IdUsuario).NombreRol);
        Assert.True(await rbac.TienePermisoAsync(ana.IdUsuario, "VENTAS.CREAR"));
        Assert.False(await rbac.TienePermisoAsync(ana.IdUsuario, "CAJA.CERRAR"));
        Assert.True(await rbac.TienePermisoAsync(jefe.IdUsuario, "CAJA.CERRAR"));

        await rbac.EstablecerOverrideAsync(ana.IdUsuario, cerrar.IdPermiso, true);
        await rbac.EstablecerOverrideAsync(ana.IdUsuario, vender.IdPermiso, false);
        Assert.True(await rbac.TienePermisoAsync(ana.IdUsuario, "CAJA.CERRAR"));
        Assert.False(await rbac.TienePermisoAsync(ana.IdUsuario, "VENTAS.CREAR"));
    }

    [Fact]
    public async Task No_se_elimina_un_rol_con_usuarios_ni_se_repite_un_documento()
    {
        var rbac = CrearServicio(new FakeRbacRepository());
        var rol = await rbac.CrearRolAsync(new CrearRolDto { Nombre = "Cajero" });
        await rbac.CrearUsuarioAsync(new CrearUsuarioDto { Documento = "v1", NombreCompleto = "Ana", Contrasena = "x", IdRol = rol.IdRol });

        await Assert.ThrowsAsync<InvalidOperationException>(() => rbac.EliminarRolAsync(rol.IdRol));
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            rbac.CrearUsuarioAsync(new CrearUsuarioDto { Documento = " V1 ", NombreCompleto = "Otra", Contrasena = "y", IdRol = rol.IdRol }));
    }

    [Fact]
    public void Catalogo_de_permisos_toma_el_primer_codigo_y_el_area_del_proveedor()
    {
        var registro = new PermisosCatalogRegistry(new IModuloPermisosProvider[]
        {
            new Proveedor("CAJA", AreaModulo.Administracion, new ModuloPermisoDefinition("CAJA.ABRIR", "CAJA", "Sesion", "Abrir")),
            new Proveedor("OTRO", AreaModulo.Pos, new ModuloPermisoDefinition("caja.abrir", "OTRO", "x", "Repetido"))
        });

        var def = Assert.Single(registro.ObtenerCatalogoCompleto());
        Assert.Equal(("CAJA", AreaModulo.Administracion), (def.Modulo, def.Area));
        Assert.True(registro.ModuloExiste(" otro "));
    }

    private sealed record Proveedor(string CodigoModulo, AreaModulo Area, params ModuloPermisoDefinition[] Permisos) : IModuloPermisosProvider
    {
        public string NombreModulo => CodigoModulo;
        public string IconoModulo => string.Empty;
        public IReadOnlyList<ModuloPermisoDefinition> ObtenerPermisos() => Permisos;
    }
}

/// <summary>Port kept in memory; the only implementation (OBBETIX StoreRbacRepository) needs the OBBETIX store.</summary>
internal sealed class FakeRbacRepository : IRbacRepository
{
    private readonly List<Rol> _roles = new();
    private readonly List<Permiso> _permisos = new();
    private readonly List<Usuario> _usuarios = new();
    private readonly List<RolPermiso> _rolesPermisos = new();
    private readonly List<UsuarioPermiso> _overrides = new();

    public Task<List<Rol>> ObtenerRolesAsync(bool soloActivos, CancellationToken ct = default) => Task.FromResult(_roles.ToList());
    public Task<Rol?> ObtenerRolPorIdAsync(int id, CancellationToken ct = default) => Task.FromResult(_roles.FirstOrDefault(r => r.IdRol == id));
    public Task<Rol?> ObtenerRolPorNombreAsync(string nombre, CancellationToken ct = default) => Task.FromResult(_roles.FirstOrDefault(r => r.Nombre == nombre));
    public Task<Rol> CrearRolAsync(Rol rol, CancellationToken ct = default) { rol.IdRol = _roles.Count + 1; _roles.Add(rol); return Task.FromResult(rol); }
    public Task ActualizarRolAsync(Rol rol, CancellationToken ct = default) => Task.CompletedTask;
    public Task EliminarRolAsync(int id, CancellationToken ct = default) { _roles.RemoveAll(r => r.IdRol == id); return Task.CompletedTask; }
    public Task<bool> ExistenUsuariosEnRolAsync(int idRol, CancellationToken ct = default) => Task.FromResult(_usuarios.Any(u => u.IdRol == idRol));
    public Task<List<Permiso>> ObtenerPermisosAsync(CancellationToken ct = default) => Task.FromResult(_permisos.ToList());
    public Task<Permiso?> ObtenerPermisoPorCodigoAsync(string codigo, CancellationToken ct = default) => Task.FromResult(_permisos.FirstOrDefault(p => p.Codigo == codigo));
    public Task<Permiso?> ObtenerPermisoPorIdAsync(int id, CancellationToken ct = default) => Task.FromResult(_permisos.FirstOrDefault(p => p.IdPermiso == id));
    public Task<Permiso> CrearPermisoAsync(Permiso permiso, CancellationToken ct = default) { permiso.IdPermiso = _permisos.Count + 1; _permisos.Add(permiso); return Task.FromResult(permiso); }
    public Task<List<Usuario>> ObtenerUsuariosAsync(bool soloActivos, CancellationToken ct = default) =>
        Task.FromResult(_usuarios.Where(u => !soloActivos || u.Estado).Select(u => { u.Rol = _roles.FirstOrDefault(r => r.IdRol == u.IdRol); return u; }).ToList());
    public Task<Usuario?> ObtenerUsuarioPorIdAsync(int id, CancellationToken ct = default) => Task.FromResult(_usuarios.FirstOrDefault(u => u.IdUsuario == id));
    public Task<Usuario?> ObtenerUsuarioPorDocumentoAsync(string documento, CancellationToken ct = default) => Task.FromResult(_usuarios.FirstOrDefault(u => u.Documento == documento));
    public Task<Usuario> CrearUsuarioAsync(Usuario usuario, CancellationToken ct = default) { usuario.IdUsuario = _usuarios.Count + 1; _usuarios.Add(usuario); return Task.FromResult(usuario); }
    public Task ActualizarUsuarioAsync(Usuario usuario, CancellationToken ct = default) => Task.CompletedTask;
    public Task EliminarUsuarioAsync(int id, CancellationToken ct = default) { _usuarios.RemoveAll(u => u.IdUsuario == id); return Task.CompletedTask; }
    public Task GuardarCambiosAsync(CancellationToken ct = default) => Task.CompletedTask;

    public Task ReemplazarPermisosDeRolAsync(int idRol, IEnumerable<int> idsPermiso, CancellationToken ct = default)
    {
        _rolesPermisos.RemoveAll(rp => rp.IdRol == idRol);
        _rolesPermisos.AddRange(idsPermiso.Select(id => new RolPermiso { IdRol = idRol, IdPermiso = id }));
        return Task.CompletedTask;
    }

    public Task EstablecerOverrideAsync(UsuarioPermiso overridePermiso, CancellationToken ct = default)
    {
        _overrides.RemoveAll(o => o.IdUsuario == overridePermiso.IdUsuario && o.IdPermiso == overridePermiso.IdPermiso);
        _overrides.Add(overridePermiso);
        return Task.CompletedTask;
    }

    public Task<Usuario?> ObtenerUsuarioConAccesoAsync(int id, CancellationToken ct = default)
    {
        var u = _usuarios.FirstOrDefault(x => x.IdUsuario == id);
        if (u is null) return Task.FromResult<Usuario?>(null);
        u.Rol = _roles.FirstOrDefault(r => r.IdRol == u.IdRol);
        if (u.Rol is not null)
            u.Rol.Permisos = _rolesPermisos.Where(rp => rp.IdRol == u.IdRol)
                .Select(rp => new RolPermiso { IdRol = rp.IdRol, IdPermiso = rp.IdPermiso, Permiso = _permisos.First(p => p.IdPermiso == rp.IdPermiso) }).ToList();
        u.PermisosPersonalizados = _overrides.Where(o => o.IdUsuario == id)
            .Select(o => new UsuarioPermiso { IdUsuario = id, IdPermiso = o.IdPermiso, Otorgado = o.Otorgado, Permiso = _permisos.First(p => p.IdPermiso == o.IdPermiso) }).ToList();
        return Task.FromResult<Usuario?>(u);
    }
}
