namespace ZenvaRa.Nomina.Shared.Dtos
{
    /// <summary>
    /// DTO que devuelve el monto acumulado de retenciones de IVSS y FAOV de un empleado/nomina pendiente por enterar al fisco (SSO-03, Art. 62 Ord. 5).
    /// </summary>
    public record EnteroRetencionesDto(
        int Anio,
        int Mes,
        decimal TotalRetencionesEmpleados,
        decimal TotalAportesPatronales,
        decimal TotalEnterar);

    /// <summary>
    /// Request para registrar el pago mensual ante la TGR (SSO-03), asentando contablemente los cargos en los pasivos temporales y consolidando el Egreso.
    /// </summary>
    public record EnteroRetencionesRequest(
        int Anio,
        int Mes,
        int IdCuentaBancariaTesoreria,
        int IdCuentaPasivoRetenciones,
        int IdCuentaPasivoAportes,
        string ReferenciaBancariaFisco);
}
