/*
 * Stub update manager that does nothing: it reports an installed 1.0.0 build, never finds a
 * download, and ignores scheduling and restart requests.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Velopack;
using Velopack.Sources;

namespace VoiceHotKey;

internal class DesignUpdatesManagement : IUpdatesManagement
{
    public void ScheduleAutoUpdate()
    {
    }

    public bool IsInstalled()
    {
        return true;
    }

    public Version GetVersion()
    {
        return new Version(1,0,0);
    }

    public Task<bool> DownloadUpdatesAsync()
    {
        return Task.FromResult(false);
    }

    public void ApplyUpdatesAndRestart()
    {
        
    }
}
