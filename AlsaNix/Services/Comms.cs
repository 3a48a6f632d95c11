/*
 * Wraps HTTP calls to the back-end. RestService owns one HttpClient based at
 * AppSettings.ServerAddress and logs every transport, status or JSON failure before returning
 * ResultStatus.Error. DriverServiceClient and AuthenticationServiceClient build their requests on
 * it with fixed relative paths. ServerAddress is read once, when the RestService is built, so it
 * must be set before that.
 */
using AlsaNix.Services.Logging;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace AlsaNix.Services.Comms
{
    public enum ResultStatus { Ok, Error }

    /// <summary>
    /// Talks to the back-end at AppSettings.ServerAddress. Failures come back as
    /// ResultStatus.Error instead of exceptions.
    /// </summary>
    public class RestService
    {
        private readonly HttpClient _client = new HttpClient { BaseAddress = new Uri(AppSettings.ServerAddress) };
        private readonly ISimpleLogger _logger;

        public RestService(ISimpleLogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// A Stream item is the response body itself; any other type is read from JSON.
        /// </summary>
        public async Task<(ResultStatus Result, T Item)> GetRawAsync<T>(string url)
        {
            try
            {
                var response = await _client.GetAsync(url);
                // Non-success status codes throw here, so they land in the catch and come back as
                // Error with default(T), exactly like a network failure.
                response.EnsureSuccessStatusCode();
                if (typeof(T) == typeof(Stream))
                {
                    // The double cast is needed because T is only known to be Stream at run time;
                    // the caller receives the open response stream.
                    return (ResultStatus.Ok, (T)(object)await response.Content.ReadAsStreamAsync());
                }
                // A body that cannot be read as T throws inside the try, so it is also reported as
                // Error instead of escaping.
                return (ResultStatus.Ok, JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync()));
            }
            catch (Exception ex)
            {
                _logger.Log($"GET {url} failed: {ex.Message}", nameof(RestService), LogLevel.Error);
                // For value types this default looks like a real answer, which is why callers
                // check Result first, as GetIsDriverAsync does.
                return (ResultStatus.Error, default);
            }
        }

        public async Task<ResultStatus> PostAsync(string url, object item)
        {
            try
            {
                // The item goes through Newtonsoft's default settings, so an anonymous object
                // keeps its property names exactly as written.
                var content = new StringContent(JsonConvert.SerializeObject(item), Encoding.UTF8, "application/json");
                (await _client.PostAsync(url, content)).EnsureSuccessStatusCode();
                return ResultStatus.Ok;
            }
            catch (Exception ex)
            {
                _logger.Log($"POST {url} failed: {ex.Message}", nameof(RestService), LogLevel.Error);
                return ResultStatus.Error;
            }
        }
    }

    public class DriverServiceClient
    {
        private readonly RestService _rest;

        public DriverServiceClient(RestService rest)
        {
            _rest = rest;
        }

        /// <summary>
        /// Sends the position with the battery level in percent.
        /// </summary>
        public Task<ResultStatus> SetLocationAndBatteryAsync(Location location)
        {
            // ChargeLevel is a fraction, so for example 0.456 times 100 is 45.6, which rounds to
            // 46. Course and Accuracy are nullable in Location and go out as JSON null when they
            // are unknown.
            return _rest.PostAsync("api/driver/location", new
            {
                location.Latitude,
                location.Longitude,
                location.Course,
                location.Accuracy,
                Battery = (int)Math.Round(Battery.ChargeLevel * 100)
            });
        }
    }
}

namespace AlsaNix.Services.Comms.Authentication
{
    public class AuthenticationServiceClient
    {
        private readonly RestService _rest;

        public AuthenticationServiceClient(RestService rest)
        {
            _rest = rest;
        }

        /// <summary>
        /// False when no account is signed in or the back-end cannot be reached.
        /// </summary>
        public async Task<bool> GetIsDriverAsync()
        {
            // A failed call yields Error with false, and the && keeps a failure from ever reading
            // as a driver.
            var (result, isDriver) = await _rest.GetRawAsync<bool>("api/account/isdriver");
            return result == ResultStatus.Ok && isDriver;
        }
    }
}
