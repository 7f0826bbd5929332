/*
 * Carries client and supplier data between callers and TercerosService. ClienteDto and
 * ProveedorDto are the read models the service returns. The Crear DTOs omit the Id, Estado and
 * FechaRegistro, because the service sets or receives those. The Actualizar DTOs add Estado, which
 * the service copies onto the stored record. TercerosFiltroDto is handed unchanged to the
 * repository, which applies it.
 */
using System;

namespace ZenvaRa.Terceros.Shared.DTOs;

public class ClienteDto
{
    public int IdCliente { get; set; }
    /// <summary>
    /// TercerosService trims and upper-cases Documento before storing it, so values read back
    /// arrive in that form.
    /// </summary>
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string? Telefono { get; set; }
    public string? Correo { get; set; }
    public string? Direccion { get; set; }
    /// <summary>
    /// False marks a record that the service soft-deleted or that was deactivated through an
    /// update.
    /// </summary>
    public bool Estado { get; set; }
    public DateTime FechaRegistro { get; set; }
}

public class CrearClienteDto
{
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string? Telefono { get; set; }
    public string? Correo { get; set; }
    public string? Direccion { get; set; }
}

public class ActualizarClienteDto
{
    public string Documento { get; set; } = string.Empty;
    public string NombreCompleto { get; set; } = string.Empty;
    public string? Telefono { get; set; }
    public string? Correo { get; set; }
    public string? Direccion { get; set; }
    /// <summary>
    /// Defaults to true and is copied as-is by the service. An update built without setting Estado
    /// therefore leaves the client active, even one that was previously soft-deleted.
    /// </summary>
    public bool Estado { get; set; } = true;
}

// ── Proveedores ──────────────────────────────────────────────────
public class ProveedorDto
{
    public int IdProveedor { get; set; }
    public string Documento { get; set; } = string.Empty;
    public string RazonSocial { get; set; } = string.Empty;
    public string? Correo { get; set; }
    public string? Telefono { get; set; }
    public string? Direccion { get; set; }
    public string? SitioWeb { get; set; }
    public bool EsExtranjero { get; set; }
    public int? IdPais { get; set; }
    public int? DiasPromedioEntrega { get; set; }
    public bool Estado { get; set; }
    public DateTime FechaRegistro { get; set; }
}

public class CrearProveedorDto
{
    public string Documento { get; set; } = string.Empty;
    public string RazonSocial { get; set; } = string.Empty;
    public string? Correo { get; set; }
    public string? Telefono { get; set; }
    public string? Direccion { get; set; }
    public string? SitioWeb { get; set; }
    public bool EsExtranjero { get; set; }
    public int? IdPais { get; set; }
    public int? DiasPromedioEntrega { get; set; }
}

public class ActualizarProveedorDto
{
    public string Documento { get; set; } = string.Empty;
    public string RazonSocial { get; set; } = string.Empty;
    public string? Correo { get; set; }
    public string? Telefono { get; set; }
    public string? Direccion { get; set; }
    public string? SitioWeb { get; set; }
    public bool EsExtranjero { get; set; }
    public int? IdPais { get; set; }
    public int? DiasPromedioEntrega { get; set; }
    /// <summary>
    /// Same rule as for clients: an update that leaves this at its default of true reactivates the
    /// supplier.
    /// </summary>
    public bool Estado { get; set; } = true;
}

public class TercerosFiltroDto
{
    /// <summary>
    /// The service applies neither field itself; it only sorts the repository's result.
    /// </summary>
    public string? Busqueda { get; set; }
    public bool SoloActivos { get; set; } = true;
}
