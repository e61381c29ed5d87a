namespace VoiceHotKey.Settings;

/// <summary>
/// The balancers last received, used until the next refresh.
/// </summary>
public class BalancersOptions
{
    public BalancerDto[] Items { get; set; } = [];
}

public record BalancerDto(string Name, Guid Uuid, string Url);
