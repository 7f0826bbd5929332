/*
 * Reads and saves the company record, either as an Empresa entity or as separate fields. With
 * separate fields, the tax defaults to "IGV" at 18.0, with the tax inactive.
 */
using OBBETIX.StoreLogic.Entities.Seguridad;

namespace OBBETIX.Desktop.Services.Configuracion;

public interface IEmpresaService
{
    Task<Empresa?> GetEmpresaAsync();
    Task SaveEmpresaAsync(Empresa empresa);
    Task SaveEmpresaAsync(
        string nombreComercial,
        string telefono,
        string tipoDoc,
        string numDoc,
        string direccion,
        string logoRuta,
        string? razonSocial = null,
        string? email = null,
        string tipoImpuesto = "IGV",
        decimal porcentajeImpuesto = 18.0m,
        bool impuestoActivo = false);
}
