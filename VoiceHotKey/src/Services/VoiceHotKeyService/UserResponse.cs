/*
 * Holds the user, token and license data returned by the backend, with helpers that derive license
 * state from the license fields.
 */
namespace VoiceHotKey.Services.VoiceHotKeyService;

public record UserResponse(UserDto User, string Token, UserLicenseDto License);

public record UserLicenseDto(string Name,
    DateTime? ActivatedTimestamp,
    DateTime? ExpirationTimestamp,
    string Type,
    bool CanManageSubscription,
    bool CanBuySubscription,
    bool? CanAI,
    bool? CanPurchaseSubscription,
    bool? IsCancelled,
    int? MaxSize,
    int? MaxDuration,
    bool? AllowVideo)
{
    public bool IsTrial() => Type is "evaluation" or "trial";

    public bool ResolveCanAI()
    {
        if (CanAI.HasValue)
            return CanAI.Value;

        // When the backend sends no CanAI value, every plan type except "starter" is treated as
        // allowing AI.
        return Type is not "starter";
    }

    public bool IsExpired()
    {
        // A license with no expiration timestamp never expires.
        if (!ExpirationTimestamp.HasValue)
            return false;

        return ExpirationTimestamp.Value < DateTime.UtcNow;
    }

    public bool WillExpireIn(TimeSpan period)
    {
        if (!ExpirationTimestamp.HasValue)
            return false;

        // This compares against UtcNow. An already expired license also returns true, because the
        // difference is negative. For example, expiry two days away with a period of seven days
        // gives true.
        return ExpirationTimestamp.Value - DateTime.UtcNow < period;
    }
}
