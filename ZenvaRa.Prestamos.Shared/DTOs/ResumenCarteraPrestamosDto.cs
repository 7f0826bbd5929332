/*
 * Aggregate loan-portfolio figures with active and EnMora counts; currency code defaults to "USD".
 */
namespace ZenvaRa.Prestamos.Shared.DTOs;

public record ResumenCarteraPrestamosDto(
    decimal TotalDeudaPasivaVigente,
    decimal TotalCuotasMesPorPagar,
    int PrestamosActivosCount,
    int PrestamosEnMoraCount,
    string MonedaBaseCodigo = "USD");
