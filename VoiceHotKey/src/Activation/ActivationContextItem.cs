/*
 * Holds one activation's state: a hotkey record and stroke Guid fixed at construction, plus a
 * handler and pipeline context that stay null until set later.
 */
using System;
using VoiceHotKey.Settings;
using VoiceHotKey.ActionsHandlers;
using VoiceHotKey.Pipelines;


namespace VoiceHotKey.Activation
{
    class ActivationContextItem
    {
        public HotKeyRecord HotKeyRecord { get; }
        /// <summary>
        /// Reads through to HotKeyRecord on every access rather than copying it.
        /// </summary>
        public string Action { get { return HotKeyRecord.Action; } }
        public Guid StrokeGuid { get; }
        public IActionHandler? Handler { get; set; }
        public PipelineContext? Context { get; set; }

        public ActivationContextItem(HotKeyRecord hotKeyRecord, Guid strokeGuid)
        {
            HotKeyRecord = hotKeyRecord;
            StrokeGuid = strokeGuid;
        }
    }
}
