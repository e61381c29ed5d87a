/*
 * Models a problem report: one record holding the message, phone, user, license, app, device, OS
 * and info values, plus any number of named files carried as raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using VoiceHotKey.Services;
using VoiceHotKey.Services.VoiceHotKeyService;

namespace VoiceHotKey.Services
{
    public record ProblemReportData(
        string Text,
        string Phone,
        UserDto? User,
        UserLicenseDto? License,
        string App,
        string DeviceId,
        string? OS,
        InfoData Info);

    /// <summary>
    /// Sent as the "data" part, each file as a part of its own.
    /// </summary>
    public class ProblemReport
    {
        public ProblemReportData Data { get; set; }
        /// <summary>
        /// Defaults to an empty array, so a report without attachments enumerates to nothing rather
        /// than null.
        /// </summary>
        public IEnumerable<ProblemReportFile> Files { get; set; } = Array.Empty<ProblemReportFile>();
    }

    public class ProblemReportFile
    {
        public string Name { get; set; }
        public byte[] Data { get; set; }
    }
}
