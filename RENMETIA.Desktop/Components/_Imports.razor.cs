using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using RENMETIA.Desktop;
using RENMETIA.Desktop.Components;
using RENMETIA.Desktop.Components.Layout;

namespace RENMETIA.Desktop.Components;

public partial class _Imports
{
}
