/*
 * Wraps the browser Screen Wake Lock API for Blazor code. RequestWakeLock checks for support, asks
 * the browser for a screen lock and returns a WakeLock that pairs a process-wide numeric id with
 * the JavaScript sentinel object. ReleaseWakeLock releases and disposes that sentinel. Each lock
 * is kept in a static concurrent dictionary from its request until its release.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Threading.Tasks;
using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace MelbeVio.Client
{
    public class WakeLock
    {
        public WakeLock(int id, IJSObjectReference jsObjectReference)
        {
            this.Id = id;
            this.JsObjectReference = jsObjectReference;
        }

        public int Id { get; }

        public IJSObjectReference JsObjectReference { get; }
    }

    public static class WakeLockInterops
    {
        /// <summary>
        /// Throws NotSupportedException when navigator.wakeLock is absent. The interop call awaits
        /// the browser's promise and returns its result as an object reference.
        /// </summary>
        public static async Task<WakeLock> RequestWakeLock(IJSRuntime jsRuntime)
        {
            if (!await IsSupportedAsync(jsRuntime))
            {
                throw new NotSupportedException("The browser does not support the screen wake lock API.");
            }

            IJSObjectReference jsObjectReference = await jsRuntime.InvokeAsync<IJSObjectReference>(
                          "navigator.wakeLock.request",
                          new[] { "screen" });

            // Ids start at 1 and increase by one with each request, across all callers.
            var wakeLockId = Interlocked.Increment(ref s_nextId);
            var wakeLock = new WakeLock(wakeLockId, jsObjectReference);

            s_wakeLocks.TryAdd(wakeLockId, wakeLock);

            return wakeLock;
        }

        public static async Task ReleaseWakeLock(WakeLock wakeLock)
        {
            if (wakeLock == null || wakeLock.JsObjectReference == null)
            {
                throw new ArgumentNullException(nameof(wakeLock));
            }

            // release must be called before DisposeAsync, because the reference cannot be invoked
            // once it has been disposed.
            await wakeLock.JsObjectReference.InvokeVoidAsync("release");
            await wakeLock.JsObjectReference.DisposeAsync();

            s_wakeLocks.TryRemove(wakeLock.Id, out _);
        }

        public static async Task<bool> IsSupportedAsync(IJSRuntime jsRuntime)
        {
            // Evaluates a typeof expression in the page, so a missing API yields false instead of
            // an error.
            return await jsRuntime.InvokeAsync<bool>("eval", new object[] { "typeof navigator.wakeLock !== 'undefined'" });
        }

        private static int s_nextId;
        private static readonly ConcurrentDictionary<int, WakeLock> s_wakeLocks = new();
    }
}
