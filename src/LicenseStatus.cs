namespace MelveVo.Plugin.Misc.LLMsTXTGenerator;

/// <summary>
/// Version status
/// </summary>
public enum LicenseStatus
{
    /// <summary>
    /// Unregistered
    /// </summary>
    Unregistered = 0,

    /// <summary>
    /// Registered
    /// </summary>
    Registered = 1,

    /// <summary>
    /// Expired
    /// </summary>
    Expired = 3,

    /// <summary>
    /// Bad proof 
    /// </summary>
    BadProof = 4,

    /// <summary>
    /// Bad serial number
    /// </summary>
    BadSerialNumber = 5,

    /// <summary>
    /// Development
    /// </summary>
    Development = 6,

    /// <summary>
    /// Contact to support
    /// </summary>
    ContactToSupport = 7,

    /// <summary>
    /// Trial expired
    /// </summary>
    TrialExpired = 8
}
