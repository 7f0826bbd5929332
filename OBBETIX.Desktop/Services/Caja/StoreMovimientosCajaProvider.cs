/*
 * Builds the per-session cash ledger shown in the UI. It places a synthetic opening row with the
 * initial fund first, then adds the session's financial movements in date order. Each row carries
 * the running balance. The opening amount and date come from ICajaRepository, and the movements
 * come from IFinanzasCrudService.
 */
using OBBETIX.Desktop.Services.Finanzas;
using ZenvaRa.Caja.Shared.DTOs;
using ZenvaRa.Caja.Shared.Ports;

namespace OBBETIX.Desktop.Services.Caja;

/// <summary>
/// Reutiliza el IFinanzasCrudService indexado por sesión para construir el detalle de movimientos en UI.
/// </summary>
public class StoreMovimientosCajaProvider : IMovimientosCajaProvider
{
    private readonly IFinanzasCrudService _finanzasService;
    private readonly ICajaRepository _cajaRepo;

    public StoreMovimientosCajaProvider(IFinanzasCrudService finanzasService, ICajaRepository cajaRepo)
    {
        _finanzasService = finanzasService;
        _cajaRepo = cajaRepo;
    }

    public async Task<List<MovimientoCajaItemDto>> ObtenerMovimientosPorSesionAsync(int idSesion, decimal fondoInicial, CancellationToken ct = default)
    {
        // Si la sesión está en BD puede traer su monto inicial real
        var sesion = await _cajaRepo.ObtenerSesionAsync(idSesion, ct);
        // The stored MontoInicial takes precedence, and fondoInicial is used only when no session
        // is found. A found session's date arrives in UTC from the repository mapping, while the
        // fallback is the current local time.
        decimal montoInicial = sesion?.MontoInicial ?? fondoInicial;
        DateTime fechaApertura = sesion?.FechaApertura ?? DateTime.Now;

        var items = new List<MovimientoCajaItemDto>();

        // Añadir el fondo inicial como renglón auxiliar
        items.Add(new MovimientoCajaItemDto
        {
            IdMovimiento = 0,
            Fecha = fechaApertura,
            ModuloOrigen = "APERTURA",
            ReferenciaId = idSesion,
            Descripcion = "Apertura de turno de caja (Fondo inicial)",
            FormaPago = "EFECTIVO",
            TipoMovimiento = "INGRESO",
            MontoTotal = montoInicial,
            SaldoAcumulado = montoInicial
        });

        // Sorting by Fecha makes the balance accumulate in chronological order.
        var movimientos = (await _finanzasService.GetMovimientosBySesionAsync(idSesion))
            .OrderBy(m => m.Fecha)
            .ToList();

        decimal saldoAcumulado = montoInicial;

        foreach (var m in movimientos)
        {
            // This joins the distinct payment-method names. A detail with no FormaPago counts as
            // "Efectivo", and a movement with no details shows "EFECTIVO".
            string formasPago = m.Detalles != null && m.Detalles.Any()
                ? string.Join(", ", m.Detalles.Select(d => d.FormaPago?.Nombre ?? "Efectivo").Distinct())
                : "EFECTIVO";

            // For example, starting from 500, an INGRESO of 200 gives 700 and a following EGRESO
            // of 50 gives 650. Any other type is still listed but leaves the balance unchanged.
            if (string.Equals(m.TipoMovimiento, "INGRESO", StringComparison.OrdinalIgnoreCase))
            {
                saldoAcumulado += m.MontoTotal;
            }
            else if (string.Equals(m.TipoMovimiento, "EGRESO", StringComparison.OrdinalIgnoreCase))
            {
                saldoAcumulado -= m.MontoTotal;
            }

            // A blank description falls back to module plus reference, such as "Ventas #42".
            string descripcionAmpliada = !string.IsNullOrWhiteSpace(m.Descripcion)
                ? m.Descripcion
                : $"{m.ModuloOrigen} #{m.ReferenciaId}";

            items.Add(new MovimientoCajaItemDto
            {
                IdMovimiento = m.IdMovimiento,
                Fecha = m.Fecha,
                ModuloOrigen = string.IsNullOrWhiteSpace(m.ModuloOrigen) ? "MOVIMIENTO" : m.ModuloOrigen.ToUpperInvariant(),
                ReferenciaId = m.ReferenciaId,
                Descripcion = descripcionAmpliada,
                FormaPago = formasPago,
                TipoMovimiento = m.TipoMovimiento.ToUpperInvariant(),
                MontoTotal = m.MontoTotal,
                SaldoAcumulado = saldoAcumulado
            });
        }

        return items;
    }
}
