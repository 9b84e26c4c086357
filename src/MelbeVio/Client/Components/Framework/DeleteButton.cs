/*
 * Renders a red full-width button that calls OnDelete when clicked. While the parent sets IsBusy,
 * it shows a disabled button with a spinner and BusyMessage instead. The busy state comes only
 * from the parent on each render and the button never changes it, so the parent must turn IsBusy
 * on and off around its delete work.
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

public class DeleteButton : ComponentBase
{
  #region Inject

  [Inject] ToastService ToastService { get; set; }
  [Inject] VibrationService VibrationService { get; set; }
  [Inject] ILocalStorageService LocalStorage { get; set; }
  [Inject] NavigationManager Navigation { get; set; }
  [Inject] AppState AppState { get; set; }
  [Inject] IWebAssemblyHostEnvironment HostEnvironment { get; set; }

  #endregion
  [Parameter] public bool IsBusy { get; set; }
  [Parameter] public string Text { get; set; }
  [Parameter] public string BusyMessage { get; set; }
  [Parameter] public EventCallback<MouseEventArgs> OnDelete { get; set; }

  protected override void BuildRenderTree(RenderTreeBuilder builder)
  {
    // The two branches use separate sequence numbers, so switching IsBusy replaces one button
    // element with the other instead of patching its attributes. The busy button has no onclick
    // handler, so clicks while busy reach no handler.
    if (IsBusy)
    {
      builder.OpenElement(0, "button");
      builder.AddAttribute(1, "type", "button");
      builder.AddAttribute(2, "class", "btn btn-danger btn-block");
      builder.AddAttribute(3, "disabled");
      builder.AddMarkupContent(4, "<div class=\"spinner-border spinner-border-sm me-2\" role=\"status\"><span class=\"sr-only\"></span></div>\n        ");
      builder.AddContent(5, BusyMessage);
      builder.CloseElement();
    }
    else
    {
      builder.OpenElement(6, "button");
      builder.AddAttribute(7, "type", "button");
      builder.AddAttribute(8, "class", "btn btn-danger btn-block");
      builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDelete));
      builder.AddContent(10, Text);
      builder.CloseElement();
    }
  }
}
