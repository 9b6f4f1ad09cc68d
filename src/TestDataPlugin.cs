/*
 * Works out the plugin's licence state from a JSON record kept as a setting and from a licence
 * server's answers. LoadRecordAsync reads the record once per instance, creating it with the trial
 * starting now on first use, and caches it in _record. The other methods change that record and
 * persist it through SaveRecordAsync. RefreshRegisterAsync and RenewTrialPeriodAsync post to the
 * server through SendAsync and store the outcome, and GetLicenseStatusAsync then derives a status
 * from the record and the saved serial number. Errors and a debug trace accumulate in the instance
 * for the caller to read after those calls.
 */
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Nop.Core;
using Nop.Services.Configuration;

namespace MelveVo.Plugin.Misc.LLMsTXTGenerator;

/// <summary>
/// Licence check of the plugin: a trial period from the first check, and the licence server's answer on the serial number
/// </summary>
public class TestDataPlugin
{
    #region Fields

    private const int TrialDays = 30;

    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IConfiguration _configuration;
    /// <summary>
    /// _errors and _debug only grow during an instance's life, so HasErrors, GetErrors and GetDebug
    /// report everything gathered since construction.
    /// </summary>
    private readonly List<string> _errors = new();
    private readonly StringBuilder _debug = new();
    /// <summary>
    /// This cache stays null until LoadRecordAsync runs, which is why GetTrialPeriodEnd gives an
    /// empty string before any status call.
    /// </summary>
    private Record _record;

    #endregion

    #region Ctor

    public TestDataPlugin(ISettingService settingService, IStoreContext storeContext, IConfiguration configuration)
    {
        _settingService = settingService;
        _storeContext = storeContext;
        _configuration = configuration;
    }

    #endregion

    #region Utilities

    /// <summary>
    /// What is kept under the setting key <see cref="PluginLog.SystemName3"/>
    /// </summary>
    private class Record
    {
        public DateTime TrialStartUtc { get; set; }
        public DateTime? TrialEndUtc { get; set; }
        public string SerialNumber { get; set; }
        public bool Accepted { get; set; }
        public bool Unreachable { get; set; }

        /// <summary>
        /// A server-granted TrialEndUtc wins; otherwise the trial ends TrialDays after its start.
        /// For example, a start 10 days ago leaves 20 days.
        /// </summary>
        public DateTime TrialEnd => TrialEndUtc ?? TrialStartUtc.AddDays(TrialDays);
    }

    private class Answer
    {
        public bool Ok { get; set; }
        public string Message { get; set; }
        public DateTime? TrialEndUtc { get; set; }
    }

    private async Task<Record> LoadRecordAsync()
    {
        if (_record != null)
            return _record;

        var text = await _settingService.GetSettingByKeyAsync<string>(PluginLog.SystemName3);
        // An empty or missing setting yields a new record. A stored JSON "null" also deserialises
        // to null and takes the same path.
        _record = string.IsNullOrEmpty(text) ? null : JsonSerializer.Deserialize<Record>(text);
        if (_record == null)
        {
            _record = new Record { TrialStartUtc = DateTime.UtcNow };
            // The record is saved at once so the trial start is fixed on first use and later
            // instances do not reset it.
            await SaveRecordAsync();
        }
        return _record;
    }

    private Task SaveRecordAsync() => _settingService.SetSettingAsync(PluginLog.SystemName3, JsonSerializer.Serialize(_record));

    private async Task<string> GetSerialNumberAsync() =>
        (await _settingService.LoadSettingAsync<LLMsTXTGeneratorSettings>()).SerialNumber;

    /// <summary>
    /// Posts a request to the licence server; null when it could not be reached
    /// </summary>
    private async Task<Answer> SendAsync(string action, object request)
    {
        // The base comes from the configuration key LicenseServer:Url with any trailing slash
        // dropped, so a base ending in a slash and the action "register" join with a single slash.
        var url = $"{_configuration["LicenseServer:Url"]?.TrimEnd('/')}/{action}";
        _debug.AppendLine($"POST {url} {JsonSerializer.Serialize(request)}");
        try
        {
            using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            using var response = await client.PostAsJsonAsync(url, request);
            var text = await response.Content.ReadAsStringAsync();
            _debug.AppendLine($"{(int)response.StatusCode} {text}");

            // The body is read as JSON with web options (camelCase, case-insensitive) whatever the
            // HTTP status, so {"ok":false} maps to Ok. A body that is not JSON throws into the
            // catch and is treated as unreachable.
            var answer = JsonSerializer.Deserialize<Answer>(text, JsonSerializerOptions.Web);
            if (!answer.Ok && !string.IsNullOrEmpty(answer.Message))
                _errors.Add(answer.Message);
            return answer;
        }
        catch (Exception ex)
        {
            _debug.AppendLine(ex.Message);
            _errors.Add("The licence server could not be reached.");
            return null;
        }
    }

    #endregion

    #region Methods

    public async Task<LicenseStatus> GetLicenseStatusAsync()
    {
        var record = await LoadRecordAsync();
        var serialNumber = await GetSerialNumberAsync();
        // The serial number counts as checked only when the saved setting is non-empty and equals
        // the one last sent to the server.
        var serialNumberChecked = !string.IsNullOrEmpty(serialNumber) && serialNumber == record.SerialNumber;

        // The order matters: an accepted serial wins even after the trial ends. Otherwise an
        // expired trial outranks an unreachable server, which outranks a refused serial.
        if (serialNumberChecked && record.Accepted)
            return LicenseStatus.Registered;
        if (DateTime.UtcNow > record.TrialEnd)
            return LicenseStatus.TrialExpired;
        if (record.Unreachable)
            return LicenseStatus.ContactToSupport;
        if (serialNumberChecked)
            return LicenseStatus.BadSerialNumber;
        return LicenseStatus.Unregistered;
    }

    public async Task<string> GetMessageAboutLicenceAsync()
    {
        return await GetLicenseStatusAsync() switch
        {
            LicenseStatus.Registered => "",
            LicenseStatus.TrialExpired => "The trial period has expired: enter a serial number to go on using the plugin.",
            LicenseStatus.ContactToSupport => "The licence server could not be reached: please contact support.",
            LicenseStatus.BadSerialNumber => "The serial number was refused by the licence server.",
            _ => $"The plugin is not registered: its trial period ends on {GetTrialPeriodEnd()}."
        };
    }

    public async Task<string> GetStoreUrlAsync() => (await _storeContext.GetCurrentStoreAsync()).Url;

    public string GetTrialPeriodEnd() => _record?.TrialEnd.ToString("yyyy-MM-dd") ?? "";

    /// <summary>
    /// Sends the saved serial number and the store URL to the licence server and keeps its answer
    /// </summary>
    public async Task RefreshRegisterAsync()
    {
        var serialNumber = await GetSerialNumberAsync();
        if (string.IsNullOrEmpty(serialNumber))
            return;

        var record = await LoadRecordAsync();
        var answer = await SendAsync("register", new { serialNumber, storeUrl = await GetStoreUrlAsync() });
        // Serial, acceptance and reachability are overwritten together, so a failed call after an
        // earlier success clears Accepted.
        record.SerialNumber = serialNumber;
        record.Accepted = answer?.Ok == true;
        record.Unreachable = answer == null;
        await SaveRecordAsync();
    }

    /// <summary>
    /// Asks the licence server to extend the trial period; a new end date is kept only when granted
    /// </summary>
    public async Task<bool> RenewTrialPeriodAsync()
    {
        var record = await LoadRecordAsync();
        var answer = await SendAsync("trial", new { serialNumber = await GetSerialNumberAsync(), storeUrl = await GetStoreUrlAsync(), trialEndUtc = record.TrialEnd });
        // Only an Ok answer that also carries an end date extends the trial. Unreachable is set
        // from this call whether or not the extension is granted.
        var granted = answer?.Ok == true && answer.TrialEndUtc.HasValue;
        if (granted)
            record.TrialEndUtc = answer.TrialEndUtc;
        record.Unreachable = answer == null;
        await SaveRecordAsync();
        return granted;
    }

    public bool HasErrors() => _errors.Count > 0;

    public IList<string> GetErrors() => _errors;

    public string GetDebug() => _debug.ToString();

    #endregion
}
