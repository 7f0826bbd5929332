/*
 * These tests cover the audit log on an in-memory SQLite database: the hash chain linking each
 * event to the previous one, detection of a row altered outside the service, archiving of old rows
 * behind anchor entries, the user-name filter, and paging on the log page. Each test class
 * instance builds its own provider and migrates once in the constructor.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using System.Text.RegularExpressions;
using Microsoft.Extensions.DependencyInjection;
using ZenvaRa.Auditoria.Data;
using ZenvaRa.Auditoria.Data.Data;
using ZenvaRa.Auditoria.Shared;
using ZenvaRa.Auditoria.Shared.DTOs;
using ZenvaRa.Auditoria.Shared.Enums;
using ZenvaRa.Auditoria.Shared.Ports;
using ZenvaRa.Auditoria.UI.Pages;
using ZenvaRa.Tests.Caja;

namespace ZenvaRa.Tests.Auditoria;

public class AuditoriaTests : IDisposable
{
    /// <summary>
    /// An in-memory SQLite database lives only while this connection is open. It is therefore
    /// opened in the constructor and kept until Dispose.
    /// </summary>
    private readonly SqliteConnection _conexion = new("Data Source=:memory:");
    private readonly ServiceProvider _proveedor;

    public AuditoriaTests()
    {
        _conexion.Open();
        var services = new ServiceCollection();
        services.AddAuditoriaData(o => o.UseSqlite(_conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Auditoria")));
        services.AddAuditoria();
        _proveedor = services.BuildServiceProvider();
        using var scope = _proveedor.CreateScope();
        scope.ServiceProvider.GetRequiredService<AuditoriaDbContext>().Database.Migrate();
    }

    public void Dispose()
    {
        // The provider, and the contexts it built over the connection, is disposed before the
        // connection itself.
        _proveedor.Dispose();
        _conexion.Dispose();
    }

    /// <summary>
    /// Events differ only by entity key, so every row is otherwise identical and the test outcomes
    /// depend only on the chain.
    /// </summary>
    private static EventoAuditoriaDto Evento(string clave) =>
        new("Ventas", TipoAccionAuditoria.Update, "Factura", clave, ValoresNuevosJson: "{\"Total\":100}");

    /// <summary>
    /// Each event stores the previous event's hash, so the second HashPrevio equals the first
    /// HashActual. The raw UPDATE changes row 1 without the service, and verification then reports
    /// row 1 as the first corrupt record.
    /// </summary>
    [Fact]
    public async Task Registra_eventos_y_la_cadena_falla_tras_alterar_una_fila()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IAuditoriaService>();

        var primero = await servicio.RegistrarEventoAsync(Evento("F-1"));
        var segundo = await servicio.RegistrarEventoAsync(Evento("F-2"));
        Assert.Equal(primero.HashActual, segundo.HashPrevio);
        Assert.Equal(NivelSeveridad.Info, segundo.NivelSeveridad);

        var valida = await servicio.VerificarIntegridadCadenaAsync();
        Assert.True(valida.EsValida);
        Assert.Equal(2, valida.TotalRegistrosVerificados);

        var db = scope.ServiceProvider.GetRequiredService<AuditoriaDbContext>();
        await db.Database.ExecuteSqlRawAsync("UPDATE BitacoraAuditoria SET ClavePrimariaEntidad = 'F-9' WHERE IdLog = 1");

        var alterada = await servicio.VerificarIntegridadCadenaAsync();
        Assert.False(alterada.EsValida);
        Assert.Equal(1, alterada.IdPrimerRegistroCorrupto);
    }

    /// <summary>
    /// Row 1, then row 2, is moved back to 2020, before the 2021 cut-off, so each archive run takes
    /// exactly one row. After the two runs the remaining log holds two ArchiveAnchor entries, and
    /// the chain still verifies.
    /// </summary>
    [Fact]
    public async Task Archivar_dos_veces_deja_anclas_propias_y_la_cadena_restante_integra()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IAuditoriaService>();
        var db = scope.ServiceProvider.GetRequiredService<AuditoriaDbContext>();
        foreach (var clave in new[] { "F-1", "F-2", "F-3" })
            await servicio.RegistrarEventoAsync(Evento(clave));
        var corte = new SolicitudArchivadoDto(new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc));

        await db.Database.ExecuteSqlRawAsync("UPDATE BitacoraAuditoria SET FechaHoraUtc = '2020-01-01 00:00:00' WHERE IdLog = 1");
        var primero = await servicio.ArchivarLogsAntiguosAsync(corte);
        await db.Database.ExecuteSqlRawAsync("UPDATE BitacoraAuditoria SET FechaHoraUtc = '2020-01-01 00:00:00' WHERE IdLog = 2");
        var segundo = await servicio.ArchivarLogsAntiguosAsync(corte);

        Assert.Equal((1, 1), (primero.RegistrosArchivados, segundo.RegistrosArchivados));
        var resto = await servicio.ConsultarBitacoraAsync(new ConsultaAuditoriaFilter());
        Assert.Equal(2, resto.Items.Count(x => x.TipoAccion == TipoAccionAuditoria.ArchiveAnchor));
        Assert.True((await servicio.VerificarIntegridadCadenaAsync()).EsValida);
    }

    /// <summary>
    /// The event is recorded with no user given. The filter finds it with both "sistema" and
    /// "SYSTEM", but not with an unrelated name.
    /// </summary>
    [Fact]
    public async Task El_filtro_de_usuario_encuentra_por_parte_del_nombre_o_por_id()
    {
        using var scope = _proveedor.CreateScope();
        var servicio = scope.ServiceProvider.GetRequiredService<IAuditoriaService>();
        await servicio.RegistrarEventoAsync(Evento("F-1"));

        async Task<int> Contar(string texto) => (await servicio.ConsultarBitacoraAsync(new ConsultaAuditoriaFilter(NombreUsuario: texto))).Items.Count;
        Assert.Equal((1, 1, 0), (await Contar("sistema"), await Contar("SYSTEM"), await Contar("Elena")));
    }

    [Fact]
    public async Task La_bitacora_muestra_las_25_entradas_de_cada_pagina()
    {
        // A second provider over the same connection; the tables already exist from the
        // constructor's migration.
        var services = new ServiceCollection();
        services.AddAuditoriaData(o => o.UseSqlite(_conexion, x => x.MigrationsHistoryTable("__EFMigrationsHistory_Auditoria")));
        services.AddAuditoria();

        // The 26 events are registered through the provider that renders the page, before the
        // render.
        var html = await RenderPagina.RenderAsync<BitacoraAuditoriaPage>(services, async sp =>
        {
            for (var i = 1; i <= 26; i++)
                await sp.GetRequiredService<IAuditoriaService>().RegistrarEventoAsync(Evento($"F-{i}"));
        });

        // The trailing "<" keeps "F-1" from matching F-10 to F-19. 25 rows are shown and F-1, the
        // first registered, is not among them.
        Assert.Equal(25, Regex.Matches(html, @"Factura / F-\d+<").Count);
        Assert.DoesNotContain("Factura / F-1<", html);
    }
}
