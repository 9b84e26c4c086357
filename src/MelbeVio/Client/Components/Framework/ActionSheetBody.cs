/*
 * Wraps its child content in a div with the offcanvas-body class, so it lays out as the body
 * section of offcanvas markup such as the ActionSheet div.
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

public class ActionSheetBody : ComponentBase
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
    builder.AddAttribute(1, "class", "offcanvas-body");
    // With no ChildContent passed, the div still renders but stays empty, because a null fragment
    // adds nothing.
    builder.AddContent(2, ChildContent);
    builder.CloseElement();
  }
}
