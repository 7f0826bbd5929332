/*
 * Declares an internal attribute class with no members or data.
 */
namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : global::System.Attribute
{
    public EmbeddedAttribute()
    {
    }
}
