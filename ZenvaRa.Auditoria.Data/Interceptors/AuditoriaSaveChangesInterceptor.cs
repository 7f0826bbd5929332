/*
 * Hooks EF Core's asynchronous save so that, before changes reach the database, each tracked
 * entity that is added, modified or deleted becomes one audit event, except BitacoraAuditoria rows
 * and types marked [NoAudit]. SavingChangesAsync calls CaptureAuditEntries, which gets the key
 * text for each entry from GetPrimaryKeyValue and its before and after snapshots from
 * ExtractPropertyValues, masking any value IsConfidential flags. Each snapshot is serialized to
 * JSON and joined with module, company, user, machine and origin data from the context accessor.
 * The events go to the audit service one at a time, and then the save continues.
 */
using System.Reflection;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using ZenvaRa.Auditoria.Shared.DTOs;
using ZenvaRa.Auditoria.Shared.Entities;
using ZenvaRa.Auditoria.Shared.Enums;
using ZenvaRa.Auditoria.Shared.Ports;
using ZenvaRa.Auditoria.Shared.Attributes;

namespace ZenvaRa.Auditoria.Data.Interceptors;

/// <summary>
/// Interceptor base de EF Core para capturar automáticamente la auditoría de todas las
/// entidades del sistema cuando se llama a SaveChangesAsync.
/// Genera eventos de auditoría para las entidades creadas, modificadas o eliminadas,
/// excluyendo automáticamente entidades decoradas con [NoAudit] y enmascarando campos con [Confidential].
/// </summary>
public class AuditoriaSaveChangesInterceptor : SaveChangesInterceptor
{
    private readonly IAuditoriaService _auditoriaService;
    private readonly IAuditoriaContextAccessor _contextAccessor;
    /// <summary>
    /// Written into every event as ModuloOrigen, and "Host" when the registering code passes no
    /// module name.
    /// </summary>
    private readonly string _moduloOrigen;

    public AuditoriaSaveChangesInterceptor(
        IAuditoriaService auditoriaService,
        IAuditoriaContextAccessor contextAccessor,
        string moduloOrigen = "Host")
    {
        _auditoriaService = auditoriaService;
        _contextAccessor = contextAccessor;
        _moduloOrigen = moduloOrigen;
    }

    /// <summary>
    /// Capture has to happen before the base call, because once EF Core accepts the saved changes
    /// the entries become Unchanged and their original values are reset.
    /// </summary>
    public override async ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData,
        InterceptionResult<int> result,
        CancellationToken cancellationToken = default)
    {
        // Without a context there is no change tracker to read, so the save passes straight to the
        // base implementation.
        if (eventData.Context is null)
        {
            return await base.SavingChangesAsync(eventData, result, cancellationToken);
        }

        // Capturar las entradas antes de guardar cambios (para poder acceder a valores originales y actuales)
        var auditEntries = CaptureAuditEntries(eventData.Context);

        if (auditEntries.Count > 0)
        {
            foreach (var auditEvent in auditEntries)
            {
                try
                {
                    // Each event is sent on its own with the save's cancellation token, so a
                    // failing call is caught and the loop moves on to the next event while the
                    // save still goes ahead.
                    await _auditoriaService.RegistrarEventoAsync(auditEvent, cancellationToken);
                }
                catch (Exception)
                {
                    // Silenciar fallos de auditoría para no romper la transacción principal
                }
            }
        }

        // The incoming result is returned as is, so auditing neither suppresses nor replaces the
        // save.
        return await base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    private List<EventoAuditoriaDto> CaptureAuditEntries(DbContext context)
    {
        var events = new List<EventoAuditoriaDto>();

        foreach (var entry in context.ChangeTracker.Entries())
        {
            // Saltar si es la propia entidad BitacoraAuditoria o tiene [NoAudit]
            if (entry.Entity is BitacoraAuditoria || entry.Entity.GetType().GetCustomAttribute<NoAuditAttribute>() != null)
            {
                continue;
            }

            // Saltar si no es un estado de modificación/creación/borrado
            if (entry.State != EntityState.Added && entry.State != EntityState.Modified && entry.State != EntityState.Deleted)
            {
                continue;
            }

            // Simple CLR type name without namespace, so same-named types in different namespaces
            // produce the same EntidadAfectada.
            var entityName = entry.Entity.GetType().Name;
            var primaryKeyValue = GetPrimaryKeyValue(entry);

            var action = entry.State switch
            {
                EntityState.Added => TipoAccionAuditoria.Insert,
                EntityState.Modified => TipoAccionAuditoria.Update,
                EntityState.Deleted => TipoAccionAuditoria.Delete,
                _ => TipoAccionAuditoria.Insert
            };

            // Added entries get only a current snapshot and Deleted entries only a previous one,
            // and the missing side stays null in the DTO rather than becoming an empty JSON
            // object.
            var (previousValues, currentValues) = ExtractPropertyValues(entry);

            // Severity is passed as null and company comes from IdEmpresa. User, machine
            // and origin are read from the accessor once per entry, at capture time.
            events.Add(new EventoAuditoriaDto(
                ModuloOrigen: _moduloOrigen,
                TipoAccion: action,
                EntidadAfectada: entityName,
                ClavePrimariaEntidad: primaryKeyValue,
                Severidad: null, // Auto-resolver en el Service
                ValoresAnterioresJson: previousValues is null ? null : JsonSerializer.Serialize(previousValues),
                ValoresNuevosJson: currentValues is null ? null : JsonSerializer.Serialize(currentValues),
                MotivoJustificacion: null,
                MetadatosAdicionalesJson: null,
                IdEmpresa: _contextAccessor.ObtenerIdEmpresaActual(),
                IdUsuario: _contextAccessor.ObtenerIdUsuarioActual(),
                NombreUsuario: _contextAccessor.ObtenerNombreUsuarioActual(),
                RolUsuario: _contextAccessor.ObtenerRolUsuarioActual(),
                MachineHwid: _contextAccessor.ObtenerMachineHwid(),
                OrigenTransaccion: _contextAccessor.ObtenerOrigenTransaccion()
            ));
        }

        return events;
    }

    private static string GetPrimaryKeyValue(Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entry)
    {
        var key = entry.Metadata.FindPrimaryKey();
        // Keyless entity types have no primary key metadata, so their events carry the marker
        // UNKNOWN_KEY instead of a value.
        if (key is null)
        {
            return "UNKNOWN_KEY";
        }

        // Key parts follow the key's property order, use current values and are joined with
        // colons: a composite key with Id=3 and Codigo="A" gives "3:A", and a null part gives
        // "3:NULL".
        var keyValues = key.Properties
            .Select(p => entry.Property(p.Name).CurrentValue?.ToString() ?? "NULL")
            .ToArray();

        return string.Join(":", keyValues);
    }

    private static (Dictionary<string, object?>? Previous, Dictionary<string, object?>? Current) ExtractPropertyValues(
        Microsoft.EntityFrameworkCore.ChangeTracking.EntityEntry entry)
    {
        Dictionary<string, object?>? previous = null;
        Dictionary<string, object?>? current = null;

        // Snapshots hold every property of the entry, not only the changed ones, so a Modified
        // entry yields two full dictionaries keyed by property name.
        if (entry.State == EntityState.Deleted || entry.State == EntityState.Modified)
        {
            previous = new Dictionary<string, object?>();
            foreach (var property in entry.Properties)
            {
                if (IsConfidential(property))
                {
                    // Masking applies to both snapshots, so both sides read "********" even when
                    // the value changed.
                    previous[property.Metadata.Name] = "********";
                }
                else
                {
                    previous[property.Metadata.Name] = property.OriginalValue;
                }
            }
        }

        if (entry.State == EntityState.Added || entry.State == EntityState.Modified)
        {
            current = new Dictionary<string, object?>();
            foreach (var property in entry.Properties)
            {
                if (IsConfidential(property))
                {
                    current[property.Metadata.Name] = "********";
                }
                else
                {
                    current[property.Metadata.Name] = property.CurrentValue;
                }
            }
        }

        return (previous, current);
    }

    /// <summary>
    /// A name must match whole but case is ignored, so "PasswordHash" and "PIN" are masked while
    /// "UserPassword" is not.
    /// </summary>
    private static readonly HashSet<string> SensitivePropertyNames = new(StringComparer.OrdinalIgnoreCase)
    {
        "password", "passwordhash", "contrasena", "token", "refreshtoken",
        "secret", "secreto", "pin", "cvv", "tarjetacredito", "creditcard"
    };

    private static bool IsConfidential(Microsoft.EntityFrameworkCore.ChangeTracking.PropertyEntry property)
    {
        // Propiedades sensibles estándar por nombre
        if (SensitivePropertyNames.Contains(property.Metadata.Name))
        {
            return true;
        }

        // Verificar atributo en el modelo CLR si existe
        var clrProp = property.Metadata.PropertyInfo;
        // Shadow properties have no PropertyInfo, so for them only the name list can mark a value
        // as confidential.
        if (clrProp is not null && clrProp.GetCustomAttribute<ConfidentialAttribute>() is not null)
        {
            return true;
        }

        return false;
    }
}
