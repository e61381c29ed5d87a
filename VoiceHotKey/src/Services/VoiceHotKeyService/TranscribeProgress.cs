/*
 * Immutable records that carry upload byte counts and transcription progress, where any
 * transcription field may be null.
 */
using System;

namespace VoiceHotKey.Services.VoiceHotKeyService
{
    public record UploadProgress(long Total, long Uploaded);


    public record TranscribeProgress(TimeSpan? Duration, TimeSpan? Progress, string? ProgressText, string? Error = null, string? Message = null)
    {
        /// <summary>
        /// One shared record with every field null, reused instead of allocating a new all-null
        /// record each time.
        /// </summary>
        public static readonly TranscribeProgress Empty = new TranscribeProgress(null, null, null, null, null);
    }
}
