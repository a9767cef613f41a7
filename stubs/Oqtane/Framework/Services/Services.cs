// Stand-in for Oqtane: the client service base over HTTP and the service contracts the screens use.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Oqtane.Models;
using Oqtane.Shared;

namespace Oqtane.Services
{
    public interface IClientStartup
    {
        void ConfigureServices(IServiceCollection services);
    }

    public interface ISettingService
    {
        Task<Dictionary<string, string>> GetModuleSettingsAsync(int moduleId);
        Task UpdateModuleSettingsAsync(Dictionary<string, string> settings, int moduleId);
        string GetSetting(Dictionary<string, string> settings, string settingName, string defaultValue);
        Dictionary<string, string> SetSetting(Dictionary<string, string> settings, string settingName, string settingValue);
    }

    public interface IProfileService
    {
        Task<List<Profile>> GetProfilesAsync(int siteId);
    }

    public interface IUserService
    {
        Task<User> GetUserAsync(int userId, int siteId);
    }

    /// <summary>
    /// Base of the client services: JSON calls to the site's API. A call that fails answers the
    /// default result, as the screens expect.
    /// </summary>
    public class ServiceBase
    {
        /// <summary>Fields travel as well as properties, so tuples keep their items.</summary>
        public static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web) { IncludeFields = true };

        private readonly HttpClient _http;
        private readonly SiteState _siteState;

        protected ServiceBase(HttpClient http, SiteState siteState)
        {
            _http = http;
            _siteState = siteState;
        }

        protected string CreateApiUrl(string controller)
        {
            var path = _siteState?.Alias?.Path;
            return (string.IsNullOrEmpty(path) ? "" : path + "/") + "api/" + controller;
        }

        /// <summary>Adds the auth{entity}id value that the ViewModule and EditModule policies check.</summary>
        protected string CreateAuthorizationPolicyUrl(string url, string entityName, int entityId)
        {
            return url + (url.Contains('?') ? "&" : "?") + $"auth{entityName.ToLowerInvariant()}id={entityId}";
        }

        protected async Task<T> GetJsonAsync<T>(string uri) => await GetJsonAsync<T>(uri, default);

        protected async Task<T> GetJsonAsync<T>(string uri, T defaultResult)
        {
            using var response = await _http.GetAsync(uri);
            return await ReadAsync(response, defaultResult);
        }

        protected async Task PostAsync(string uri)
        {
            using var response = await _http.PostAsync(uri, null);
            Check(response);
        }

        protected async Task<T> PostJsonAsync<T>(string uri, T value)
        {
            using var response = await _http.PostAsJsonAsync(uri, value, JsonOptions);
            return await ReadAsync(response, default(T));
        }

        protected async Task<T> PutJsonAsync<T>(string uri, T value)
        {
            using var response = await _http.PutAsJsonAsync(uri, value, JsonOptions);
            return await ReadAsync(response, default(T));
        }

        protected async Task DeleteAsync(string uri)
        {
            using var response = await _http.DeleteAsync(uri);
            Check(response);
        }

        private static async Task<T> ReadAsync<T>(HttpResponseMessage response, T defaultResult)
        {
            if (!Check(response)) return defaultResult;
            var content = await response.Content.ReadAsStringAsync();
            if (string.IsNullOrWhiteSpace(content)) return defaultResult;
            return JsonSerializer.Deserialize<T>(content, JsonOptions) ?? defaultResult;
        }

        private static bool Check(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine($"Request {response.RequestMessage?.Method} {response.RequestMessage?.RequestUri} failed: {(int)response.StatusCode}");
            }
            return response.IsSuccessStatusCode;
        }
    }
}
