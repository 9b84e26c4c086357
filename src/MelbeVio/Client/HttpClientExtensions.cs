/*
 * Wraps HttpClient GET, POST and PUT so request and response bodies are JSON written and read with
 * camelCase property names. A GET that answers 404 yields the type's default value instead of an
 * exception. POST and PUT only send the body and hand back the response unchecked.
 */
using System.Net;
using System.Text;
using System.Text.Json;

namespace MelbeVio.Client
{
    public static class HttpClientExtensions
    {
        /// <summary>
        /// The same camelCase policy is used when serializing and when deserializing, so a C#
        /// property FirstName maps to "firstName" in both directions.
        /// </summary>
        private static readonly JsonSerializerOptions s_jsonSerializerOptions = new()
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        };

        public static async Task<T> GetFromJsonAsync<T>(this HttpClient http, string uri)
        {
            using HttpResponseMessage response = await http.GetAsync(uri);

            // For a reference type this returns null, so callers have to treat null as "not
            // found".
            if (response.StatusCode == HttpStatusCode.NotFound)
                return default!;

            // Any other error status throws here; its body is not the requested type.
            response.EnsureSuccessStatusCode();

            string content = await response.Content.ReadAsStringAsync();
            return JsonSerializer.Deserialize<T>(content, s_jsonSerializerOptions);

        }

        /// <summary>
        /// The response status is not checked, so the caller decides how to handle failures.
        /// </summary>
        public static async Task<HttpResponseMessage> PostAsJsonAsync(this HttpClient http, string uri, object @object)
        {
            string content = JsonSerializer.Serialize(@object, s_jsonSerializerOptions);
            return await http.PostAsync(uri, new StringContent(content, Encoding.UTF8, "application/json"));
        }

        public static async Task<HttpResponseMessage> PutAsJsonAsync(this HttpClient http, string uri, object @object)
        {
            string content = JsonSerializer.Serialize(@object, s_jsonSerializerOptions);
            return await http.PutAsync(uri, new StringContent(content, Encoding.UTF8, "application/json"));
        }
    }
}
