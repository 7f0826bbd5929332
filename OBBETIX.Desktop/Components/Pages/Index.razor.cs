/*
 * Sends visits to /index on to /splash, replacing the history entry so Back skips this page.
 */
using Microsoft.AspNetCore.Components;

namespace OBBETIX.Desktop.Components.Pages;

[Route("/index")]
public class Index : ComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    protected override void OnInitialized()
    {
        Navigation.NavigateTo("/splash", forceLoad: false, replace: true);
    }
}
