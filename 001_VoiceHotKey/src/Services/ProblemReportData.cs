using System;
using System.Text.Json.Serialization;
using VoiceHotKey.Services;

namespace VoiceHotKey.Services
{
    /// <summary>
    /// Serialized through the source-generated BackendSourceGenerationContext, so any property
    /// added here is picked up when the project is rebuilt. Null strings are written as JSON null
    /// unless that context's options say otherwise.
    /// </summary>
    public class ProblemReportData {
        public string? InternalUserId { get; set; }
        public string? OS { get; set; }
        public string? App { get; set; }
        public string? Version { get; set; }
        public string? Hardware { get; set; }
        /// <summary>
        /// Non-nullable, so an unset value is sent as DateTime.MinValue rather than omitted.
        /// System.Text.Json writes ISO 8601, and the DateTimeKind decides the suffix: Utc adds "Z",
        /// Local adds the machine's offset, Unspecified adds none.
        /// </summary>
        public DateTime Date { get; set; }
    }
}
