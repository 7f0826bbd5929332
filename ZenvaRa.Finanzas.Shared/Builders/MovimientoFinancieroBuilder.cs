/*
 * Assembles a MovimientoFinanciero header and its DetalleMovimiento lines through chained calls,
 * and each call returns the same builder instance. AgregarLinea converts every line to base
 * currency as soon as the line is added, using the injected converter and that line's own rate.
 * The preset methods set the type and the accounting group, then add matching DEBE and HABER
 * lines. Presets add to the lines already present, so calling two presets keeps the lines from
 * both, and the group from the last call wins. Build checks that the base totals of the two sides
 * match, then returns the header with the builder's own line list attached.
 */
using ZenvaRa.Moneda.Shared.Ports;
using ZenvaRa.Finanzas.Shared.Entities;
using ZenvaRa.Finanzas.Shared.Enums;

namespace ZenvaRa.Finanzas.Shared.Builders;

public class MovimientoFinancieroBuilder
{
    /// <summary>
    /// One header instance is filled in by every setter, and Build returns this same object.
    /// </summary>
    private readonly MovimientoFinanciero _movimiento = new();
    /// <summary>
    /// Build assigns this list by reference to Detalles, so any line added after Build also appears
    /// in the returned movement.
    /// </summary>
    private readonly List<DetalleMovimiento> _lineas   = new();
    private readonly IConversorMoneda _conversor;

    /// <summary>
    /// A null converter fails here, at construction, instead of later on the first AgregarLinea
    /// call.
    /// </summary>
    public MovimientoFinancieroBuilder(IConversorMoneda conversor)
        => _conversor = conversor ?? throw new ArgumentNullException(nameof(conversor));

    public MovimientoFinancieroBuilder ConOrigen(ModuloOrigen modulo, int referenciaId, string descripcion)
    {
        _movimiento.ModuloOrigen    = modulo;
        _movimiento.ReferenciaId    = referenciaId;
        _movimiento.Descripcion     = descripcion;
        return this;
    }

    public MovimientoFinancieroBuilder ConTipo(TipoMovimientoFinanciero tipo)
    {
        _movimiento.TipoMovimiento = tipo;
        return this;
    }

    public MovimientoFinancieroBuilder ConGrupoContable(string grupo)
    {
        _movimiento.GrupoContable = grupo;
        return this;
    }

    /// <summary>
    /// A null value is accepted and stored as is, so a movement can have no session.
    /// </summary>
    public MovimientoFinancieroBuilder ConSesion(int? idSesion)
    {
        _movimiento.IdSesion = idSesion;
        return this;
    }

    public MovimientoFinancieroBuilder PorUsuario(int idUsuario)
    {
        _movimiento.IdUsuario = idUsuario;
        return this;
    }

    public MovimientoFinancieroBuilder EnFecha(DateTime fecha)
    {
        _movimiento.Fecha = fecha;
        return this;
    }

    /// <summary>
    /// No check is made on the sign of monto, the rate, the account or the currency here; only
    /// Build checks the balance.
    /// </summary>
    public MovimientoFinancieroBuilder AgregarLinea(
        TipoLineaContable tipoLinea,
        int               idCuentaFinanciera,
        int               idFormaPago,
        decimal           monto,
        string            moneda,
        decimal           tasaCambio,
        string?           numeroOperacion = null)
    {
        // MontoBase is computed now, at the moment the line is added, so that line keeps the rate
        // passed here.
        _lineas.Add(new DetalleMovimiento
        {
            TipoLinea           = tipoLinea,
            IdCuentaFinanciera  = idCuentaFinanciera,
            IdFormaPago         = idFormaPago,
            Monto               = monto,
            Moneda              = moneda,
            TasaCambio          = tasaCambio,
            MontoBase           = _conversor.ConvertirConTasa(monto, tasaCambio), 
            NumeroOperacion     = numeroOperacion
        });
        return this;
    }

    public MovimientoFinancieroBuilder ConAporteCapitalEfectivo(
        int cuentaBanco, int cuentaPatrimonio,
        int formaPago, decimal monto, string moneda, decimal tasa)
    {
        // This preset sets INGRESO. It posts the same amount as a debit to the bank account and as
        // a credit to equity.
        return ConTipo(TipoMovimientoFinanciero.INGRESO)
              .ConGrupoContable(GrupoContable.PATRIMONIO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaBanco, formaPago, monto, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaPatrimonio, formaPago, monto, moneda, tasa);
    }

    public MovimientoFinancieroBuilder ConAporteCapitalEspecie(
        int cuentaActivoFijo, int cuentaPatrimonio,
        int formaPago, decimal monto, string moneda, decimal tasa)
    {
        // This is the same entry as the cash contribution, but it is marked NEUTRAL and debits a
        // fixed-asset account instead of the bank.
        return ConTipo(TipoMovimientoFinanciero.NEUTRAL)
              .ConGrupoContable(GrupoContable.PATRIMONIO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaActivoFijo, formaPago, monto, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaPatrimonio, formaPago, monto, moneda, tasa);
    }

    public MovimientoFinancieroBuilder ConPrestamoBancario(
        int cuentaBanco, int cuentaPasivoPrestamo,
        int formaPago, decimal monto, string moneda, decimal tasa)
    {
        // This preset does not call ConTipo, so TipoMovimiento keeps whatever value was set
        // earlier, or the default.
        return ConGrupoContable(GrupoContable.PASIVO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaBanco, formaPago, monto, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaPasivoPrestamo, formaPago, monto, moneda, tasa);
    }

    public MovimientoFinancieroBuilder ConAmortizacionPrestamo(
        int cuentaBanco, int cuentaPasivoPrestamo, int cuentaGastoInteres,
        int formaPago, decimal montoPrincipal, decimal montoInteres,
        string moneda, decimal tasa)
    {
        // The single credit must equal the two debits. For example, a principal of 1000 and
        // interest of 50 give debits of 1000 and 50 and a credit of 1050. Each amount is converted
        // on its own, and Build tolerates a difference of up to 0.01.
        return ConGrupoContable(GrupoContable.PASIVO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaPasivoPrestamo, formaPago, montoPrincipal, moneda, tasa)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaGastoInteres, formaPago, montoInteres, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaBanco, formaPago, montoPrincipal + montoInteres, moneda, tasa);
    }

    public MovimientoFinancieroBuilder ConNomina(
        int cuentaBanco, int cuentaGastoNomina,
        int formaPago, decimal monto, string moneda, decimal tasa)
    {
        // This preset debits the payroll expense account and credits the bank, both for the same
        // amount.
        return ConTipo(TipoMovimientoFinanciero.EGRESO)
              .ConGrupoContable(GrupoContable.GASTO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaGastoNomina, formaPago, monto, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaBanco, formaPago, monto, moneda, tasa);
    }

    public MovimientoFinancieroBuilder ConAdelantoSueldo(
        int cuentaBanco, int cuentaAnticipo,
        int formaPago, decimal monto, string moneda, decimal tasa)
    {
        // The advance is marked EGRESO, but it is grouped as ACTIVO because the debit goes to an
        // advance account and not to an expense.
        return ConTipo(TipoMovimientoFinanciero.EGRESO)
              .ConGrupoContable(GrupoContable.ACTIVO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaAnticipo, formaPago, monto, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaBanco, formaPago, monto, moneda, tasa);
    }

    public MovimientoFinancieroBuilder ConVentaCredito(
        int cuentaCxC, int cuentaIngresos,
        int formaPagoCredito, decimal monto, string moneda, decimal tasa)
    {
        // Neither this preset nor the three after it set TipoMovimiento, so that value must be set
        // separately if it is needed.
        return ConGrupoContable(GrupoContable.INGRESO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaCxC, formaPagoCredito, monto, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaIngresos, formaPagoCredito, monto, moneda, tasa);
    }

    public MovimientoFinancieroBuilder ConCompraCredito(
        int cuentaInventario, int cuentaCxP,
        int formaPagoCredito, decimal monto, string moneda, decimal tasa)
    {
        return ConGrupoContable(GrupoContable.ACTIVO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaInventario, formaPagoCredito, monto, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaCxP, formaPagoCredito, monto, moneda, tasa);
    }

    public MovimientoFinancieroBuilder ConAjusteInventario(
        int cuentaInventario, int cuentaGastoPerdida,
        int formaPago, decimal monto, string moneda, decimal tasa)
    {
        return ConGrupoContable(GrupoContable.GASTO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaGastoPerdida, formaPago, monto, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaInventario, formaPago, monto, moneda, tasa);
    }

    public MovimientoFinancieroBuilder ConVentaMixtaConIva(
        int cuentaEfectivo, int cuentaIngresos, int cuentaIvaPorPagar,
        int formaPago, decimal totalCobrado, decimal baseImponible,
        decimal montoIva, string moneda, decimal tasa)
    {
        // The entry balances only when totalCobrado equals baseImponible plus montoIva. For
        // example, 116 = 100 + 16 passes. A total of 120 with the same split gives a difference of
        // 4, and Build throws.
        return ConGrupoContable(GrupoContable.INGRESO)
              .AgregarLinea(TipoLineaContable.DEBE, cuentaEfectivo, formaPago, totalCobrado, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaIngresos, formaPago, baseImponible, moneda, tasa)
              .AgregarLinea(TipoLineaContable.HABER, cuentaIvaPorPagar, formaPago, montoIva, moneda, tasa);
    }

    /// <summary>
    /// Compila el Asiento Contable encapsulado validando la partida doble.
    /// </summary>
    public MovimientoFinanciero Build()
    {
        // An empty entry would sum to 0 on both sides and pass the balance check, so it is
        // rejected here first.
        if (_lineas.Count == 0)
            throw new InvalidOperationException("El asiento debe tener al menos una línea.");

        // The two sides are compared in base currency, not in the original amounts, so lines in
        // different currencies can be mixed.
        decimal debe  = _lineas.Where(l => l.TipoLinea == TipoLineaContable.DEBE).Sum(l => l.MontoBase);
        decimal haber = _lineas.Where(l => l.TipoLinea == TipoLineaContable.HABER).Sum(l => l.MontoBase);

        // A difference of exactly 0.01 is still accepted. A debit total of 100.00 against 99.99
        // passes, and against 99.98 it throws.
        if (Math.Abs(debe - haber) > 0.01m)
            throw new InvalidOperationException(
                $"Asiento descuadrado: DEBE={debe:N2}, HABER={haber:N2}.");

        // Once the entry is balanced, the debit total is used as the movement total.
        _movimiento.MontoTotal = debe; 
        _movimiento.Detalles   = _lineas;
        return _movimiento;
    }
}
