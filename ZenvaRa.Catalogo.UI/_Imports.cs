global using System.Net.Http.Json;
global using Microsoft.AspNetCore.Components.Forms;
global using Microsoft.AspNetCore.Components.Routing;
global using Microsoft.AspNetCore.Components.Web;
global using Microsoft.AspNetCore.Components.Web.Virtualization;
global using Microsoft.AspNetCore.Components;

global using MudBlazor;
global using ZenvaRa.Catalogo.Shared.DTOs;
global using ZenvaRa.Catalogo.Shared.Services;
