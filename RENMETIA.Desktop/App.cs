using Microsoft.Maui.Controls;

namespace RENMETIA.Desktop;

// La ventana de MAUI: la pagina con el BlazorWebView la pone el host (stubs/BlazorHost).
public class App : Application
{
}
