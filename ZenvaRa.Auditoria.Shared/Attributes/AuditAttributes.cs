namespace ZenvaRa.Auditoria.Shared.Attributes;

/// <summary>
/// Atributo marcador para enmascarar propiedades sensibles (Confidential),
/// cumpliendo con GDPR y RBAC.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class ConfidentialAttribute : Attribute
{
    /// <summary>
    /// This is the text that stands in for the marked member's value.
    /// </summary>
    public string Mask { get; }

    /// <summary>
    /// When no mask is given, the mask is eight asterisks. The value is stored as given, so it can
    /// be empty.
    /// </summary>
    public ConfidentialAttribute(string mask = "********")
    {
        Mask = mask;
    }
}

/// <summary>
/// Atributo para excluir clases o estructuras de replicaciones DTO
/// específicas de auditoría para optimizar el rendimiento transaccional.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
public class NoAuditAttribute : Attribute
{
    public NoAuditAttribute() { }
}
