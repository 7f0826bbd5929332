/*
 * Port with one calculation that returns a document's taxes from a request, a rate catalog and
 * optional fiscal configuration.
 */
using ZenvaRa.Impuestos.Shared.Dtos;
using ZenvaRa.Impuestos.Shared.Entities;
using System.Collections.Generic;

namespace ZenvaRa.Impuestos.Shared.Ports;

public interface IImpuestosCalculator
{
    /// <summary>
    /// Configuration defaults to null, so callers may omit it.
    /// </summary>
    ResultadoCalculoImpuestoDto CalcularImpuestosDocumento(
        CalculoImpuestoRequest request,
        IEnumerable<TasaImpositiva> tasasCatalogo,
        ConfiguracionFiscal? config = null);
}
