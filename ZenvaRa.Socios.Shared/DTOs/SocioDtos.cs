/*
 * Immutable input records for registering and updating a member, carrying DataAnnotations rules
 * that a validating caller can enforce, plus a plain record of capital-stock settings. The update
 * record repeats the registration fields and rules, but drops the company id and adds an active
 * flag.
 */
using System.ComponentModel.DataAnnotations;
namespace ZenvaRa.Socios.Shared.DTOs;

/// <summary>
/// StringLength and EmailAddress treat null as valid, so only the two Required fields reject a
/// missing value. The decimal Range rejects negative share counts, so -1 fails while 0 passes.
/// </summary>
public record RegistrarSocioDto(
    Guid? IdEmpresa,
    
    [Required] [StringLength(50)] 
    string IdentificacionFiscal,
    
    [Required] [StringLength(200)]
    string NombreCompleto,
    
    [Range(typeof(decimal), "0", "999999999999.9999")] 
    decimal CantidadAcciones,
    
    bool TieneDerechoVoto,
    
    // Regla de 1 a 75 para el correo
    [StringLength(75, MinimumLength = 1)]
    [EmailAddress] 
    string Email, 
    
    // Regla de 1 a 20 para el teléfono
    [StringLength(20, MinimumLength = 1)]
    string Telefono, 
    
    string? Direccion);

/// <summary>
/// This record has no IdEmpresa, so an update carries no company id, and Activo travels explicitly
/// with every update.
/// </summary>
public record ActualizarSocioDto(
    [Required] [StringLength(50)] 
    string IdentificacionFiscal,
    
    [Required] [StringLength(200)]
    string NombreCompleto,
    
    [Range(typeof(decimal), "0", "999999999999.9999")] 
    decimal CantidadAcciones,
    
    bool TieneDerechoVoto,
    
    // Regla de 1 a 75 para el correo
    [StringLength(75, MinimumLength = 1)]
    [EmailAddress] 
    string Email, 
    
    // Regla de 1 a 20 para el teléfono
    [StringLength(20, MinimumLength = 1)]
    string Telefono, 
    
    string? Direccion,
    bool Activo);

// CONFIGURACIÓN ADMINISTRATIVA GLOBAL
public record ConfiguracionCapitalSocialDto(
    long IdConfiguracion, 
    Guid? IdEmpresa,
    decimal CapitalSocialSuscrito, 
    decimal TotalAccionesEmitidas, 
    decimal ValorNominalPorAccion, 
    string MonedaCodigo,
    int IdCuentaFinancieraCapitalSocial, 
    int IdCuentaFinancieraUtilidadesAcumuladas,
    int IdCuentaFinancieraDividendosPorPagar, 
    int IdCuentaFinancieraRetencionesImpuesto);
