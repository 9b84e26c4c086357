/*
 * Renders a bottom offcanvas div around the given content, and opens or closes it through
 * JavaScript calls keyed by the div's id. Show and Hide find the element only by that id, so they
 * can act only once the div has been rendered. Show runs OnShow after the open call, then asks for
 * a re-render.
 */
using System;
using System.Threading.Tasks;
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
using Microsoft.JSInterop;

namespace MelbeVio.Client.Components.Framework;

public class ActionSheet : ComponentBase
{
  #region Inject

  [Inject] IJSRuntime JSRuntime { get; set; }
  [Inject] ToastService ToastService { get; set; }
  [Inject] VibrationService VibrationService { get; set; }
  [Inject] ILocalStorageService LocalStorage { get; set; }
  [Inject] NavigationManager Navigation { get; set; }
  [Inject] AppState AppState { get; set; }
  [Inject] IWebAssemblyHostEnvironment HostEnvironment { get; set; }

  #endregion
  [Parameter] public RenderFragment ChildContent { get; set; }
  /// <summary>
  /// The initializer runs once per instance, so each sheet gets its own id unless a parent passes
  /// one. Two sheets sharing one id could not be told apart by the JavaScript calls.
  /// </summary>
  [Parameter] public string ElementId { get; set; } = Guid.NewGuid().ToString();
  [Parameter] public EventCallback OnShow { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    builder.OpenElement(0, "div");
    builder.AddAttribute(1, "id", ElementId);
    builder.AddAttribute(2, "class", "offcanvas offcanvas-bottom action-sheet");
    builder.AddAttribute(3, "tabindex", "-1");
    builder.AddContent(4, ChildContent);
    builder.CloseElement();
  }

  public async Task Show()
  {
    await JSRuntime.InvokeVoidAsync("actionSheetShow", ElementId);

    if (OnShow.HasDelegate)
      await OnShow.InvokeAsync();

    StateHasChanged();

  }

  public async Task Hide()
  {
    await JSRuntime.InvokeVoidAsync("actionSheetHide", ElementId);

    StateHasChanged();
  }

}
