/*
 * Implements the treasury use cases on top of a treasury repository, the Finanzas movement service
 * and a currency converter. Account reads pair each stored account with a balance that the
 * repository computes on demand. A transfer checks funds, resolves exchange rates, posts one
 * Finanzas entry with two or three lines, and then saves an outgoing and an incoming treasury
 * movement that both carry that entry's id. Voiding a movement reverses its Finanzas entry and
 * voids the other treasury movements that carry the same id. The optional Finanzas repository is
 * used only to pick the expense account for bank commissions.
 */
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;
using ZenvaRa.Finanzas.Shared.Services;
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Tesoreria.Shared.DTOs;
using ZenvaRa.Tesoreria.Shared.Entities;
using ZenvaRa.Tesoreria.Shared.Enums;
using ZenvaRa.Tesoreria.Shared.Ports;

namespace ZenvaRa.Tesoreria.Shared.Services;

/// <summary>
/// Implementación del caso de uso de Tesorería conectando bancos con finanzas.
/// </summary>
public class TesoreriaService : ITesoreriaService
{
    private readonly ITesoreriaRepository _repository;
    private readonly IMovimientoFinancieroService _finanzasService;
    private readonly IConversorMoneda _conversorMoneda;
    /// <summary>
    /// Optional dependency. When it is null, ObtenerCuentaGastoComisionesAsync skips the catalog
    /// lookup and returns its fixed default.
    /// </summary>
    private readonly ZenvaRa.Finanzas.Shared.Ports.IMovimientoFinancieroRepository? _finanzasRepo;

    public TesoreriaService(
        ITesoreriaRepository repository,
        IMovimientoFinancieroService finanzasService,
        IConversorMoneda conversorMoneda,
        ZenvaRa.Finanzas.Shared.Ports.IMovimientoFinancieroRepository? finanzasRepo = null)
    {
        _repository = repository;
        _finanzasService = finanzasService;
        _conversorMoneda = conversorMoneda;
        _finanzasRepo = finanzasRepo;
    }

    /// <summary>
    /// Builds one DTO per account returned by the repository, attaching a balance that is
    /// recalculated from movements rather than read from the entity.
    /// </summary>
    public async Task<IReadOnlyList<CuentaBancariaDto>> ObtenerCuentasAsync(
        Guid? idEmpresa = null,
        bool soloActivas = true,
        CancellationToken cancellationToken = default)
    {
        var cuentas = await _repository.ObtenerCuentasAsync(idEmpresa, soloActivas, cancellationToken);
        var dtos = new List<CuentaBancariaDto>();

        foreach (var c in cuentas)
        {
            // Balances are awaited one account at a time, so the number of repository calls grows
            // with the number of accounts.
            var saldo = await _repository.CalcularSaldoCuentaAsync(c.IdCuenta, cancellationToken);
            dtos.Add(MapToDto(c, saldo));
        }

        return dtos;
    }

    public async Task<CuentaBancariaDto?> ObtenerCuentaPorIdAsync(long idCuenta, CancellationToken cancellationToken = default)
    {
        var cuenta = await _repository.ObtenerCuentaPorIdAsync(idCuenta, cancellationToken);
        // A missing account yields null here, while the update and transfer paths throw
        // KeyNotFoundException instead.
        if (cuenta == null) return null;

        var saldo = await _repository.CalcularSaldoCuentaAsync(idCuenta, cancellationToken);
        return MapToDto(cuenta, saldo);
    }

    /// <summary>
    /// IdUsuarioCreacion is not taken from the DTO, so it keeps the entity's empty-string default.
    /// </summary>
    public async Task<CuentaBancariaDto> CrearCuentaAsync(CrearCuentaBancariaDto dto, CancellationToken cancellationToken = default)
    {
        var cuenta = new CuentaBancaria
        {
            IdEmpresa = dto.IdEmpresa,
            Banco = dto.Banco,
            TipoCuenta = dto.TipoCuenta,
            NumeroCuenta = dto.NumeroCuenta,
            Titular = dto.Titular,
            MonedaCodigo = dto.MonedaCodigo,
            PermiteSobregiro = dto.PermiteSobregiro,
            LimiteSobregiro = dto.LimiteSobregiro,
            IdCuentaFinanciera = dto.IdCuentaFinanciera,
            Activo = true,
            FechaCreacionUtc = DateTime.UtcNow
        };

        var guardada = await _repository.CrearCuentaAsync(cuenta, cancellationToken);
        // A new account has no movements yet, so the balance is reported as 0 without querying the
        // repository.
        return MapToDto(guardada, 0);
    }

    /// <summary>
    /// Overwrites the editable fields of an existing account. IdEmpresa, IdCuentaFinanciera and the
    /// creation data are left unchanged. Throws KeyNotFoundException when the id does not exist.
    /// </summary>
    public async Task<CuentaBancariaDto> ActualizarCuentaAsync(long idCuenta, ActualizarCuentaBancariaDto dto, CancellationToken cancellationToken = default)
    {
        var cuenta = await _repository.ObtenerCuentaPorIdAsync(idCuenta, cancellationToken)
            ?? throw new KeyNotFoundException($"Cuenta {idCuenta} no encontrada.");

        cuenta.Banco = dto.Banco;
        cuenta.TipoCuenta = dto.TipoCuenta;
        cuenta.NumeroCuenta = dto.NumeroCuenta;
        cuenta.Titular = dto.Titular;
        cuenta.MonedaCodigo = dto.MonedaCodigo;
        cuenta.PermiteSobregiro = dto.PermiteSobregiro;
        cuenta.LimiteSobregiro = dto.LimiteSobregiro;
        cuenta.Activo = dto.Activo;
        cuenta.FechaModificacionUtc = DateTime.UtcNow;

        var guardada = await _repository.ActualizarCuentaAsync(cuenta, cancellationToken);
        // The balance is recalculated after saving so the returned DTO reflects stored movements,
        // not the edited fields.
        var saldo = await _repository.CalcularSaldoCuentaAsync(idCuenta, cancellationToken);
        return MapToDto(guardada, saldo);
    }

    /// <summary>
    /// Returns the company's cash account, creating it if needed. A FondoFijo account wins first.
    /// Otherwise the first account whose Banco contains "Efectivo" or "Caja General", ignoring
    /// case, is used.
    /// </summary>
    public async Task<CuentaBancariaDto> ObtenerOAsegurarCuentaEfectivoEmpresaAsync(Guid? idEmpresa = null, CancellationToken cancellationToken = default)
    {
        // Inactive accounts are included on purpose, so an existing but deactivated cash account
        // is reactivated rather than duplicated.
        var cuentas = await _repository.ObtenerCuentasAsync(idEmpresa, false, cancellationToken);
        var cuentaEfectivo = cuentas.FirstOrDefault(c => c.TipoCuenta == TipoCuentaBancaria.FondoFijo)
            ?? cuentas.FirstOrDefault(c =>
                c.Banco.Contains("Efectivo", StringComparison.OrdinalIgnoreCase) || 
                c.Banco.Contains("Caja General", StringComparison.OrdinalIgnoreCase));

        if (cuentaEfectivo != null)
        {
            // Reactivation is persisted before the balance is read, so the caller always receives
            // an active account.
            if (!cuentaEfectivo.Activo)
            {
                cuentaEfectivo.Activo = true;
                await _repository.ActualizarCuentaAsync(cuentaEfectivo, cancellationToken);
            }
            var saldo = await _repository.CalcularSaldoCuentaAsync(cuentaEfectivo.IdCuenta, cancellationToken);
            return MapToDto(cuentaEfectivo, saldo);
        }

        // Si no existe, creamos la cuenta global de efectivo corporativo USD (IdCuentaFinanciera = 1 del catálogo Finanzas)
        var nuevaCuenta = new CuentaBancaria
        {
            IdEmpresa = idEmpresa, // Puede ser null si es global de empresa o grupo
            Banco = "Caja General / Efectivo Empresa",
            TipoCuenta = TipoCuentaBancaria.FondoFijo,
            NumeroCuenta = "EFECTIVO-CENTRAL",
            Titular = "Efectivo Empresa (Custodia Central)",
            MonedaCodigo = "USD",
            PermiteSobregiro = false,
            LimiteSobregiro = 0m,
            IdCuentaFinanciera = 1,
            Activo = true,
            FechaCreacionUtc = DateTime.UtcNow,
            IdUsuarioCreacion = "1"
        };

        var guardada = await _repository.CrearCuentaAsync(nuevaCuenta, cancellationToken);
        // The freshly created account has no movements, so its balance is returned as 0.
        return MapToDto(guardada, 0m);
    }

    /// <summary>
    /// Thin pass-through to the repository's balance calculation, without loading the account.
    /// </summary>
    public Task<decimal> ObtenerSaldoCalculadoAsync(long idCuenta, CancellationToken cancellationToken = default)
        => _repository.CalcularSaldoCuentaAsync(idCuenta, cancellationToken);

    public async Task<IReadOnlyList<MovimientoTesoreriaDto>> ObtenerMovimientosAsync(
        long idCuenta,
        DateTime? desde = null,
        DateTime? hasta = null,
        bool? soloPendientesConciliar = null,
        CancellationToken cancellationToken = default)
    {
        var movimientos = await _repository.ObtenerMovimientosAsync(idCuenta, desde, hasta, soloPendientesConciliar, cancellationToken);

        // A positive id lists one account's movements and labels them all with that account's
        // Banco. Any other value takes the multi-account branch, which labels each movement
        // individually.
        if (idCuenta > 0)
        {
            var cuenta = await _repository.ObtenerCuentaPorIdAsync(idCuenta, cancellationToken);
            string nombreCuenta = cuenta?.Banco ?? $"Cuenta #{idCuenta}";
            return movimientos.Select(m => MapMovimientoToDto(m, nombreCuenta)).ToList();
        }
        else
        {
            // Only active accounts go into the name dictionary. Movements whose account is
            // inactive or missing are therefore labelled "Cuenta #<id>".
            var cuentas = await _repository.ObtenerCuentasAsync(null, true, cancellationToken);
            var dictCuentas = cuentas.ToDictionary(c => c.IdCuenta, c => c.Banco);
            return movimientos.Select(m => 
            {
                string nombre = dictCuentas.TryGetValue(m.IdCuenta, out var bName) ? bName : $"Cuenta #{m.IdCuenta}";
                return MapMovimientoToDto(m, nombre);
            }).ToList();
        }
    }

    /// <summary>
    /// Moves funds between two different accounts. It returns the saved outgoing and incoming
    /// treasury movements, both linked to a single Finanzas entry.
    /// </summary>
    public async Task<(MovimientoTesoreriaDto Origen, MovimientoTesoreriaDto Destino)> TransferirFondosAsync(TransferenciaFondosDto dto, CancellationToken cancellationToken = default)
    {
        if (dto.IdCuentaOrigen == dto.IdCuentaDestino)
            throw new InvalidOperationException("La cuenta de origen y destino no pueden ser la misma.");

        // Zero and negative amounts are rejected. The commission is not validated here and is
        // added to the outgoing total as given.
        if (dto.Monto <= 0)
            throw new InvalidOperationException("El monto a transferir debe ser mayor a cero.");

        // 1. Obtener cuentas
        var origen = await _repository.ObtenerCuentaPorIdAsync(dto.IdCuentaOrigen, cancellationToken)
            ?? throw new KeyNotFoundException($"Cuenta origen {dto.IdCuentaOrigen} no encontrada.");

        var destino = await _repository.ObtenerCuentaPorIdAsync(dto.IdCuentaDestino, cancellationToken)
            ?? throw new KeyNotFoundException($"Cuenta destino {dto.IdCuentaDestino} no encontrada.");

        // 2. Calcular saldo origen y validar fondeos incluida la comisión bancaria
        var saldoOrigen = await _repository.CalcularSaldoCuentaAsync(origen.IdCuenta, cancellationToken);
        // Example: Monto 100 and ComisionBancaria 2 give a totalEgreso of 102, which is both the
        // amount checked against the balance and the amount debited from the origin account.
        decimal totalEgreso = dto.Monto + dto.ComisionBancaria;

        // Example: without overdraft, a balance of 101 against a total of 102 leaves -1 and the
        // transfer is refused.
        if (!origen.PermiteSobregiro && (saldoOrigen - totalEgreso) < 0)
        {
            throw new InvalidOperationException($"Saldo insuficiente en {origen.Banco}. Saldo disponible: {saldoOrigen:N2}, Total requerido: {totalEgreso:N2}.");
        }

        // Example: with overdraft and LimiteSobregiro 50, a balance of 10 against 102 leaves -92,
        // which is below -50, so the transfer is refused. A balance of 60 would leave -42 and
        // pass.
        if (origen.PermiteSobregiro && (saldoOrigen - totalEgreso) < -origen.LimiteSobregiro)
        {
            throw new InvalidOperationException($"La transferencia excede el límite de sobregiro permitido ({origen.LimiteSobregiro:N2}).");
        }

        // 3. Obtener tasas de cambio actuales de ambas cuentas
        decimal montoDestino = dto.Monto;
        // When both accounts share a currency these defaults stand: the destination receives
        // exactly Monto and the movement rate is 1. Any manual rate or destination amount in the
        // DTO is then ignored.
        decimal tasaCambio = 1.0m;
        decimal tasaOrigenBase = 1.0m;

        try
        {
            // A failed rate lookup aborts the transfer so no amounts are posted at a wrong rate.
            tasaOrigenBase = await _conversorMoneda.ObtenerTasaCambioAsync(origen.MonedaCodigo, cancellationToken);
        }
        catch (Exception ex)
        {
            throw new InvalidOperationException($"No se pudo obtener la tasa de cambio para {origen.MonedaCodigo}.", ex);
        }

        // Calcular el monto base total (USD) que realmente sale físicamente de la cuenta origen
        decimal totalEgresoBase = _conversorMoneda.ConvertirConTasa(totalEgreso, tasaOrigenBase);

        // La comisión es un gasto; no forma parte de lo que recibe el destino
        decimal comisionBase = dto.ComisionBancaria > 0
            ? _conversorMoneda.ConvertirConTasa(dto.ComisionBancaria, tasaOrigenBase)
            : 0m;

        // The destination's base value is the outgoing base value minus the converted commission.
        // The commission is therefore reported only against the origin.
        decimal montoBaseDestino = totalEgresoBase - comisionBase;

        // For same-currency transfers the destination line reuses the origin's base rate. The
        // cross-currency branch below replaces it.
        decimal tasaManualPorUnidad = tasaOrigenBase;

        // Three ways to set the destination amount, in priority order: a positive manual rate,
        // then a positive explicit destination amount, then catalog rates for both currencies.
        if (origen.MonedaCodigo != destino.MonedaCodigo)
        {
            if (dto.TasaCambioManual.HasValue && dto.TasaCambioManual.Value > 0)
            {
                // Tasa provista manualmente: tasaCambio es el multiplicador origen→destino
                tasaCambio = dto.TasaCambioManual.Value;
                // With a manual rate, an explicit positive MontoDestino still overrides the
                // computed amount. The stored rate stays the manual one even if the two do not
                // agree.
                montoDestino = dto.MontoDestino.HasValue && dto.MontoDestino.Value > 0
                    ? dto.MontoDestino.Value
                    : Math.Round(dto.Monto * tasaCambio, 2, MidpointRounding.AwayFromZero);
            }
            else if (dto.MontoDestino.HasValue && dto.MontoDestino.Value > 0)
            {
                // Monto destino conocido: derivar la tasa implícita
                montoDestino = dto.MontoDestino.Value;
                // Example: Monto 100 and MontoDestino 3650 give an implied rate of 36.5, rounded
                // to six decimals.
                tasaCambio = dto.Monto > 0
                    ? Math.Round(montoDestino / dto.Monto, 6, MidpointRounding.AwayFromZero)
                    : 1m;
            }
            else
            {
                // Calcular usando tasas del catálogo (USD como base)
                decimal tasaDestBase = 1.0m;
                try { tasaDestBase = await _conversorMoneda.ObtenerTasaCambioAsync(destino.MonedaCodigo, cancellationToken); }
                catch (Exception ex) { throw new InvalidOperationException($"No se pudo obtener la tasa de cambio para {destino.MonedaCodigo}.", ex); }
                // Example: an origin base rate of 1 and a destination base rate of 36.5 give
                // tasaCambio 36.5, so Monto 100 becomes a montoDestino of 3650.00. A zero origin
                // rate falls back to 1 to avoid dividing by zero.
                tasaCambio = tasaOrigenBase != 0m
                    ? Math.Round(tasaDestBase / tasaOrigenBase, 6, MidpointRounding.AwayFromZero)
                    : 1m;
                montoDestino = Math.Round(dto.Monto * tasaCambio, 2, MidpointRounding.AwayFromZero);
            }

            // Destination units per base unit, used as the rate on the destination accounting
            // line. A non-positive base amount falls back to 1.
            tasaManualPorUnidad = montoBaseDestino > 0
                ? Math.Round(montoDestino / montoBaseDestino, 6, MidpointRounding.AwayFromZero)
                : 1m;
        }

        // 4. Crear el Movimiento en Finanzas (Asiento Contable de 2 o 3 Líneas)
        var fechaOperacion = dto.Fecha ?? DateTime.UtcNow;

        var detallesAsiento = new List<DetalleMovimiento>
        {
            // Línea 1: Crédito/Salida de cuenta origen (Egreso Total)
            new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.HABER,
                IdCuentaFinanciera = origen.IdCuentaFinanciera,
                IdFormaPago = 1,
                Monto = totalEgreso,
                Moneda = origen.MonedaCodigo,
                TasaCambio = tasaOrigenBase
            },
            // Línea 2: Débito/Entrada a cuenta destino (Monto Destino exacto)
            new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = destino.IdCuentaFinanciera,
                IdFormaPago = 1,
                Monto = montoDestino,
                Moneda = destino.MonedaCodigo,
                TasaCambio = tasaManualPorUnidad
            }
        };

        // Si hay comisión bancaria, agregar línea 3
        if (dto.ComisionBancaria > 0)
        {
            // An expense account given in the DTO takes precedence. Otherwise it comes from the
            // catalog lookup, which never throws and falls back to a fixed id.
            int idCuentaComision = dto.IdCuentaGastoComision
                ?? await ObtenerCuentaGastoComisionesAsync(cancellationToken);

            detallesAsiento.Add(new DetalleMovimiento
            {
                TipoLinea = TipoLineaContable.DEBE,
                IdCuentaFinanciera = idCuentaComision,
                IdFormaPago = 1,
                Monto = dto.ComisionBancaria,
                Moneda = origen.MonedaCodigo,
                TasaCambio = tasaOrigenBase
            });
        }

        var movFinanzas = new MovimientoFinanciero
        {
            IdUsuario = 1,
            Fecha = fechaOperacion,
            TipoMovimiento = TipoMovimientoFinanciero.NEUTRAL,
            ModuloOrigen = ModuloOrigen.TRANSFERENCIA_INTERNA,
            ReferenciaId = (int)origen.IdCuenta,
            Descripcion = $"{dto.Concepto} ({origen.Banco} -> {destino.Banco})",
            Detalles = detallesAsiento
        };

        // The Finanzas entry is saved before the treasury movements, because its IdMovimiento is
        // stamped on both of them as the shared link used when voiding.
        var movimientoFinanzasGuardado = await _finanzasService.RegistrarAsync(movFinanzas, cancellationToken);

        // 5. Crear los Movimientos de Tesorería en ambas cuentas
        var movEgreso = new MovimientoTesoreria
        {
            IdCuenta = origen.IdCuenta,
            FechaOperacion = fechaOperacion,
            Tipo = TipoMovimientoTesoreria.Egreso,
            Monto = totalEgreso, // Se descuenta el total (principal + comisión)
            Moneda = origen.MonedaCodigo,
            TasaCambio = tasaOrigenBase,
            MontoBase = totalEgresoBase,
            ReferenciaBancaria = dto.Referencia,
            BeneficiarioOrdenante = destino.Banco,
            Concepto = dto.Concepto + " (Egreso hacia " + destino.Banco + ")",
            IdMovimientoFinanzasRef = movimientoFinanzasGuardado.IdMovimiento
        };

        var movIngreso = new MovimientoTesoreria
        {
            IdCuenta = destino.IdCuenta,
            FechaOperacion = fechaOperacion,
            Tipo = TipoMovimientoTesoreria.Ingreso,
            Monto = montoDestino, // Monto recibido en moneda destino
            Moneda = destino.MonedaCodigo,
            TasaCambio = tasaCambio,
            MontoBase = montoBaseDestino,
            ReferenciaBancaria = dto.Referencia,
            BeneficiarioOrdenante = origen.Banco,
            Concepto = dto.Concepto + " (Ingreso desde " + origen.Banco + ")",
            IdMovimientoFinanzasRef = movimientoFinanzasGuardado.IdMovimiento
        };

        var egresoGuardado = await _repository.RegistrarMovimientoAsync(movEgreso, cancellationToken);
        // The outgoing movement is stored before the incoming one. The returned tuple keeps that
        // order as (Origen, Destino).
        var ingresoGuardado = await _repository.RegistrarMovimientoAsync(movIngreso, cancellationToken);

        return (MapMovimientoToDto(egresoGuardado, origen.Banco), MapMovimientoToDto(ingresoGuardado, destino.Banco));
    }

    /// <summary>
    /// Returns false only when the movement does not exist. Otherwise it returns the repository's
    /// result for the requested movement, and the results of voiding linked movements are not part
    /// of it.
    /// </summary>
    public async Task<bool> AnularMovimientoAsync(long idMovimiento, string motivo, CancellationToken cancellationToken = default)
    {
        var mov = await _repository.ObtenerMovimientoPorIdAsync(idMovimiento, cancellationToken);
        if (mov == null) return false;

        // Revertir también en el microservicio de Finanzas (si aplica)
        if (mov.IdMovimientoFinanzasRef.HasValue)
        {
            // The reversal is keyed by the movement's own Finanzas id. Both legs of a transfer share
            // that entry, so the other leg is voided with it.
            await _finanzasService.AnularAsientoPorIdAsync(mov.IdMovimientoFinanzasRef.Value, cancellationToken);
            // Passes 0 as the account id, the same value the listing method treats as the
            // multi-account case. The current movement is excluded so it is voided only once, on
            // the last line.
            foreach (var otro in (await _repository.ObtenerMovimientosAsync(0, null, null, null, cancellationToken))
                         .Where(m => m.IdMovimientoFinanzasRef == mov.IdMovimientoFinanzasRef && m.IdMovimientoTesoreria != idMovimiento))
                await _repository.AnularMovimientoAsync(otro.IdMovimientoTesoreria, cancellationToken);
        }

        return await _repository.AnularMovimientoAsync(idMovimiento, cancellationToken);
    }

    // ── Helpers ──

    /// <summary>
    /// Devuelve el Id de la cuenta financiera para gastos bancarios/comisiones.
    /// Busca en el catálogo por nombre; si no la encuentra, usa la primera cuenta de tipo Gastos.
    /// Fallback: Id 9 si no hay coincidencias o Finanzas no está disponible.
    /// </summary>
    private async Task<int> ObtenerCuentaGastoComisionesAsync(CancellationToken ct)
    {
        // Without the Finanzas repository the method goes straight to the fixed default.
        if (_finanzasRepo is not null)
        {
            try
            {
                var cuentas = await _finanzasRepo.ObtenerCuentasActivasAsync(ct);
                // A name containing "Comisi" or "Bancar", ignoring case, wins over the first
                // account of type Gastos. Among several matches, catalog order decides.
                var cuenta = cuentas.FirstOrDefault(c =>
                    c.Nombre.Contains("Comisi", StringComparison.OrdinalIgnoreCase) ||
                    c.Nombre.Contains("Bancar", StringComparison.OrdinalIgnoreCase))
                    ?? cuentas.FirstOrDefault(c => c.TipoCuenta == TipoCuentaFinanciera.Gastos);
                if (cuenta is not null)
                    return cuenta.Id;
            }
            catch { /* si Finanzas no está disponible se usa el valor por defecto */ }
        }
        // Reached when the repository is absent, the lookup throws, or no account matches.
        return 9;
    }

    /// <summary>
    /// The balance is passed in by the caller because the entity does not store one.
    /// </summary>
    private static CuentaBancariaDto MapToDto(CuentaBancaria c, decimal saldo) =>
        new CuentaBancariaDto(
            c.IdCuenta,
            c.IdEmpresa,
            c.Banco,
            c.TipoCuenta,
            c.NumeroCuenta,
            c.Titular,
            c.MonedaCodigo,
            c.PermiteSobregiro,
            c.LimiteSobregiro,
            c.IdCuentaFinanciera,
            c.Activo,
            saldo,
            c.FechaCreacionUtc);

    /// <summary>
    /// The account label comes from the caller, which resolves it from a single account or a lookup
    /// dictionary, rather than from the Cuenta navigation property.
    /// </summary>
    private static MovimientoTesoreriaDto MapMovimientoToDto(MovimientoTesoreria m, string nombreCuenta) =>
        new MovimientoTesoreriaDto(
            m.IdMovimientoTesoreria,
            m.IdCuenta,
            nombreCuenta,
            m.FechaOperacion,
            m.Tipo,
            m.Monto,
            m.Moneda,
            m.TasaCambio,
            m.MontoBase,
            m.ReferenciaBancaria,
            m.BeneficiarioOrdenante,
            m.Concepto,
            m.IdMovimientoFinanzasRef,
            m.EstaConciliado,
            m.FechaConciliacion,
            m.IdLineaExtractoRef,
            m.IdUsuario);
}
