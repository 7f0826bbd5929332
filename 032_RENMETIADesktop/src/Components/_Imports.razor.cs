using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using MudBlazor;
using RENMETIA.Desktop;
using RENMETIA.Desktop.Components;
using RENMETIA.Desktop.Components.Layout;
using RENMETIA.Logic.Domain.Catalog;
using RENMETIA.Logic.Domain.Catalog.Enums;
using RENMETIA.Logic.Domain.Catalog.ValueObjects;
using RENMETIA.Logic.Services.Precios.Models;
using RENMETIA.DTO;

namespace RENMETIA.Desktop.Components;

public partial class _Imports
{
}
