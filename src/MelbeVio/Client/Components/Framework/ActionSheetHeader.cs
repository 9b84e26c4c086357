/*
 * Renders its child content as an h5 offcanvas-title inside an offcanvas-header div, which forms
 * the heading section of offcanvas markup such as the ActionSheet div.
 */
using MelbeVio.Client.Services;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using System.Net.Http;

namespace MelbeVio.Client.Components.Framework;

public class ActionSheetHeader : ComponentBase
{
  #region Inject

  [Inject] ToastService ToastService { get; set; }
  [Inject] VibrationService VibrationService { get; set; }
  [Inject] ILocalStorageService LocalStorage { get; set; }
  [Inject] NavigationManager Navigation { get; set; }
  [Inject] AppState AppState { get; set; }
  [Inject] IWebAssemblyHostEnvironment HostEnvironment { get; set; }

  #endregion

  [Parameter] public RenderFragment ChildContent { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "class", "offcanvas-header");
    // The content goes inside the h5 rather than the div, so anything passed in takes heading
    // styling. The two elements are closed in reverse order of opening to keep the tree balanced.
    builder.OpenElement(2, "h5");
    builder.AddAttribute(3, "class", "offcanvas-title");
    builder.AddContent(4, ChildContent);
    builder.CloseElement();
    builder.CloseElement();
  }
}
