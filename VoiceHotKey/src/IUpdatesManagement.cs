/*
 * Contract for checking, downloading and applying application updates; implementers supply the
 * version, and both default formatters render it with three fields, dropping the revision.
 */
using System;
using System.Threading.Tasks;

namespace VoiceHotKey;

public interface IUpdatesManagement
{
    public void ScheduleAutoUpdate();
    public bool IsInstalled();
    public Version GetVersion();

    public string FormatVersion()
    {
        return GetVersion().ToString(3);
    }

    public string GetFormattedVersion()
    {
        return GetVersion().ToString(3);
    }
    
    public Task<bool> DownloadUpdatesAsync();

    public void ApplyUpdatesAndRestart();
}
