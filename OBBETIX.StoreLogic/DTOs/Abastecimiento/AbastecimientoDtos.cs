using System;
using System.Collections.Generic;

namespace OBBETIX.StoreLogic.DTOs.Abastecimiento
{
    /// <summary>
    /// Datos necesarios para crear un nuevo envío logístico.
    /// </summary>
    public record RegistrarEnvioDTO
    {
        /// <summary>
        /// The nullable id and the free-text name sit side by side, so an agency can be given by
        /// id, by name or by both; the name defaults to empty rather than null.
        /// </summary>
        public int? Agencia_Id { get; init; }
        public string AgenciaTransporte { get; init; } = string.Empty;

        /// <summary>
        /// NACIONAL o INTERNACIONAL.
        /// </summary>
        public string TipoEnvio { get; init; } = "NACIONAL";
        public string? NumeroGuia { get; init; }
        public string DireccionDestino { get; init; } = string.Empty;
        public string? Descripcion { get; init; }

        /// <summary>
        /// Fecha de salida programada o real del transporte.
        /// </summary>
        public DateTime? FechaSalida { get; init; }
        public DateTime? FechaLlegadaEstimada { get; init; }

        /// <summary>
        /// Lista opcional de costos logísticos directos (flete, seguro, aduana, comisión de agencia, etc.).
        /// </summary>
        public List<CostoEnvioDTO> CostosExtra { get; init; } = new();
    }

    /// <summary>
    /// Datos para agregar o calcular un costo logístico/operativo.
    /// </summary>
    public record CostoAdicionalDTO
    {
        public int? IdConcepto { get; init; }
        public string Concepto { get; init; } = string.Empty;

        /// <summary>
        /// El valor por defecto para un aporte adicional al envío es ORIGEN.
        /// </summary>
        public string CategoriaCosto { get; init; } = "ORIGEN";

        /// <summary>
        /// Id del detalle de compra/factura específica que está cargando este costo logístico.
        /// </summary>
        public int? IdGasto { get; init; }

        /// <summary>
        /// Método de distribución: INDIVIDUAL, CANTIDAD, VOLUMEN, PESO o VALOR. Por defecto es AUTOMATICO.
        /// </summary>
        public string MetodoProrrateo { get; init; } = "AUTOMATICO";
        public string? Descripcion { get; init; }
        public decimal Monto { get; init; }
    }

    /// <summary>
    /// DTO reducido utilizado durante el registro inicial del envío.
    /// Contiene solo los campos esenciales para registrar un costo dentro del envío principal.
    /// </summary>
    public record CostoEnvioDTO
    {
        public int? IdConcepto { get; init; }
        public string Concepto { get; init; } = string.Empty;
        /// <summary>
        /// This reduced form carries no category or distribution method.
        /// </summary>
        public decimal Monto { get; init; }
    }
}
