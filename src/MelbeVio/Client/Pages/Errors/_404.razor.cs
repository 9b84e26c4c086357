/*
 * Renders a fixed, centred "404 Not Found" page with an image and a short message at the
 * /errors/404 route, inside the main layout and only for an authorized user.
 */
using MelbeVio.Client.Services;
using Blazored.LocalStorage;
using CurrieTechnologies.Razor.Vibration;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;

namespace MelbeVio.Client.Pages.Errors
{
  /// <summary>
  /// The route demands an authenticated user, so a signed-out visitor does not get this markup from
  /// this component.
  /// </summary>
  [Authorize]
  [Route("/errors/404")]
  [Layout(typeof(Shared.MainLayout))]
  public class _404 : ComponentBase
  {
    [Inject]
    private ToastService ToastService
    {
      get;
      set;
    } = default!;

    [Inject]
    private VibrationService VibrationService
    {
      get;
      set;
    } = default!;

    [Inject]
    private ILocalStorageService LocalStorage
    {
      get;
      set;
    } = default!;

    [Inject]
    private NavigationManager Navigation
    {
      get;
      set;
    } = default!;

    [Inject]
    private AppState AppState
    {
      get;
      set;
    } = default!;

    [Inject]
    private IWebAssemblyHostEnvironment HostEnvironment
    {
      get;
      set;
    } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
      // The whole page is one static markup block at sequence 0, and its absolute positioning at
      // full width and height centres the content over the nearest positioned ancestor.
      builder.AddMarkupContent(0, "<div class=\"d-flex align-items-center justify-content-center\" style=\"position:absolute; width: 100%; height: 100%; left: 0; top: 0; border-radius: 10px;\"><div class=\"d-flex flex-column align-items-center\"><img src=\"/images/404-seite.png\" style=\"width: 50%\">\n        <h1>404 Not Found</h1>\n        <p>Sorry, there's nothing at this address.</p></div></div>");
    }
  }
}
