/*
 * Gives the UI namespace an _Imports class whose Execute does nothing.
 */
namespace ZenvaRa.Terceros.UI;

public class _Imports
{
    protected void Execute()
    {
    }
}
