namespace OBBETIX.StoreLogic.DTOs.Abastecimiento
{
    /// <summary>
    /// DTO detallado de producto con landed cost para Monitoreo Landed y Cálculo Landed.
    /// Incluye extensiones de presentación y prorrateo por CBM.
    /// </summary>
    public record ProductoLandedCostItemDTO
    {
        // ========================================
        // CONTEXTO DE COTIZACIÓN / FACTURA
        // ========================================
        
        public int IdCotizacion { get; init; }
        public string NumeroDocumento { get; init; } = string.Empty;
        public DateTime FechaRegistro { get; init; }
        public int? IdProveedor { get; init; }
        /// <summary>
        /// Shown text when the quotation has no supplier, since IdProveedor can be null.
        /// </summary>
        public string ProveedorNombre { get; init; } = "No especificado";

        // ========================================
        // DATOS DEL PRODUCTO Y PRESENTACIÓN
        // ========================================

        public int IdProducto { get; init; }
        public string NombreProducto { get; init; } = string.Empty;
        public string CodigoProducto { get; init; } = string.Empty;

        public int? IdPresentacion { get; init; }
        public string DescripcionPresentacion { get; init; } = "Unidad Base";
        /// <summary>
        /// Defaults to 1 so a line with no presentation counts each unit as one base unit.
        /// </summary>
        public int UnidadesPorPresentacion { get; init; } = 1;
        
        public int CantidadPresentacion { get; init; }
        /// <summary>
        /// Product of presentation quantity and units per presentation. Example: 10 presentations
        /// of 25 units give 250 base units.
        /// </summary>
        public int CantidadBaseTotal { get; init; } // CantidadPresentacion * UnidadesPorPresentacion

        // ========================================
        // COSTOS DE FACTURA
        // ========================================

        public decimal PrecioFacturaPresentacion { get; init; }
        public decimal PrecioFacturaUnitarioBase { get; init; } // Precio por cada unidad base (KG/SOBRE/UNIDAD)
        public decimal SubtotalLineaFactura { get; init; }

        // ========================================
        // PRORRATEO Y LANDED COST
        // ========================================

        public decimal TotalProductosCotizacion { get; init; } // Suma de todos los productos en esta cotización
        public decimal TotalGastosAdicionalesCotizacion { get; init; } // Gastos logísticos de la cotización
        
        public decimal GastoProrrateadoLinea { get; init; } // Porción de gastos asignada a esta fila
        public decimal GastoProrrateadoUnitarioBase { get; init; } // Gasto prorrateado repartido por unidad base
        
        /// <summary>
        /// Unit landed cost is the base invoice price plus this line's share of the shared
        /// logistics costs. Example: 2.00 invoice price plus 0.25 prorated expense gives 2.50 per
        /// base unit.
        /// </summary>
        public decimal CostoRealUnitarioBase { get; init; } // Landed cost en unidad base (KG/SOBRE/UNIDAD)
        public decimal CostoRealPresentacion { get; init; } // Landed cost por cada presentación
        
        public decimal CBMTotalLinea { get; init; } // CBM asociado a esta línea

        // ========================================
        // VARIACIONES E INDICADORES
        // ========================================

        public bool EsMejorOpcion { get; set; }
        public decimal DiferenciaPorcentualVsMejor { get; set; }
        public decimal DiferenciaMontoVsMejor { get; set; }

        // ========================================
        // METADATOS ADICIONALES
        // ========================================

        public string Observaciones { get; init; }
        public string LinkAnuncio { get; init; }
    }
}
