/*
 * Read shape of a partner's capital contribution. It adds the partner's name and gives the amount
 * in its currency with the rate and MontoBase. The bank account, fixed asset, finance movement and
 * in-kind fields are nullable.
 */
using ZenvaRa.Socios.Shared.Enums;

namespace ZenvaRa.Socios.Shared.DTOs;

public record AporteCapitalDto(
    long IdAporte,
    long IdSocio,
    string NombreSocio,
    DateTime Fecha,
    TipoAporteCapital TipoAporte,
    decimal Monto,
    string MonedaCodigo,
    decimal TasaCambio,
    decimal MontoBase,
    int IdCuentaFinancieraDestino,
    string? DescripcionBienEspecie,
    decimal? ValorTasacionBien,
    long? IdActivoFijoRef,
    string? NumeroActaAsamblea,
    int? IdMovimientoFinanzasRef,
    long? IdCuentaBancariaDestino);
