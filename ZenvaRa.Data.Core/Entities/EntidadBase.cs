/*
 * Base for stored entities: each new instance gets a fresh Guid and a UTC creation time, and
 * starts active.
 */
using System;

namespace ZenvaRa.Data.Core.Entities;

public abstract class EntidadBase
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public DateTime FechaCreacion { get; set; } = DateTime.UtcNow;
    public DateTime? FechaModificacion { get; set; }
    public bool Activo { get; set; } = true;
}
