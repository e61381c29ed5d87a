/*
 * Holds the stored account: token, user, licence, a trial-licence timestamp and phone.
 */
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Settings;

public class AccountOptions
{
    public string? Token { get; set; }
    public UserLicenseDto? License { get; set; }
    public UserDto? User { get; set; }
    public DateTime? TrialLicenseExpireSoonTimestamp { get; set; }
    public string? Phone { get; set; }
}
