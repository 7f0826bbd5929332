using ZenvaRa.Auditoria.Shared.Entities;
using ZenvaRa.Auditoria.Shared.Enums;

namespace ZenvaRa.Auditoria.Shared.DTOs;

/// <summary>
/// Resultado del archivado y purga de logs antiguos.
/// Cumple ISO 27001 A.12.7 (Retención de registros) y evita crecimiento infinito.
/// </summary>
public record ResultadoArchivadoDto(
    bool Exitoso,
    long RegistrosArchivados,
    string HashAncla,
    string RutaArchivoGenerado,
    string MensajeError
);
