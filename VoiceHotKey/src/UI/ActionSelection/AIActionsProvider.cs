/*
 * Turns saved AI settings into action definitions for the selector: a fixed row of general
 * actions, a tone row with some hidden entries, an optional translate row, and a separate array of
 * custom prompt definitions. Each method reloads options through the injected manager on every
 * call, so settings edited between calls are picked up next time. No other state is kept.
 */
using VoiceHotKey.Settings;
using VoiceHotKey.Lang;
using VoiceHotKey.Services;
using VoiceHotKey.UI.ActionSelection.Definitions;
using VoiceHotKey.Utils;

#pragma warning disable RS0030
namespace VoiceHotKey.UI.ActionSelection
{
    internal class AIActionsProvider
    {
        /// <summary>
        /// The only dependency; settings are read from its AI and Transcribe sections at call time
        /// rather than cached here.
        /// </summary>
        private readonly IAppOptionsManager _appOptionsManager;

        public AIActionsProvider(IAppOptionsManager appOptionsManager)
        {
            _appOptionsManager = appOptionsManager;
        }
        
        /// <summary>
        /// Returns only saved prompts with non-whitespace text; blank entries get no button.
        /// </summary>
        public AICustomActionDefinition[] GetCustom()
        {
            var aiOptions = _appOptionsManager.AI.Load();
            // An empty list returns early, while a list holding only blank prompts reaches the
            // filter below and also yields an empty array.
            if (!aiOptions.Items.Any())
            {
                return Array.Empty<AICustomActionDefinition>();
            }

            // The saved item itself is passed into each definition, which is how the selector
            // later reaches it through Item.
            return aiOptions.Items
                .Where(x => !string.IsNullOrWhiteSpace(x.Prompt))
                .Select(x => new AICustomActionDefinition(Resources.Custom, x, true))
                .ToArray();
        }

        /// <summary>
        /// Yields rows in display order: general actions, tones, then translations when any
        /// languages are set.
        /// </summary>
        public IEnumerable<IActionDefinition[]> GetActions()
        {
            // Because this method is an iterator, options are loaded only when enumeration starts,
            // and again on every new enumeration.
            var aiOptions = _appOptionsManager.AI.Load();

            var languages = aiOptions.TranslateLanguages;
            // With no translation languages saved, the transcription languages are used instead;
            // if both are empty the translate row is left out.
            if (languages.Length == 0)
            {
                languages = _appOptionsManager.Transcribe.Languages;
            }

            // A null header makes the selector show this row without a label; the case labels are
            // cased to preview their own effect.
            yield return new IActionDefinition[]
            {
                new AIDefaultActionDefinition(null, "ask_ai", EmojiUtils.GetEmoji("AI") + Resources.AskAI, IsVisible: true),
                new AIDefaultActionDefinition(null, "add_emoji", EmojiUtils.GetEmoji("AIEmoji") + Resources.AddEmoji, IsVisible: true),
                new AIDefaultActionDefinition(null, "fix_grammar", EmojiUtils.GetEmoji("Pencil") + Resources.FixGrammar, IsVisible: true),
                new AIDefaultActionDefinition(null, "improve_writing", EmojiUtils.GetEmoji("ImproveWriting") + Resources.ImproveWriting, IsVisible: true),
                new LocalActionDefinition(null, LocalActionType.Uppercase, EmojiUtils.GetEmoji("UpperCase") + Resources.Uppercase.ToUpperInvariant(), IsVisible: true),
                new LocalActionDefinition(null, LocalActionType.Lowercase, EmojiUtils.GetEmoji("LowerCase") + Resources.Lowercase.ToLowerInvariant(), IsVisible: true),
            };

            // All tones share id "tone" and differ by Param, e.g. "fun" resolves to "tone_fun";
            // the two entries with IsVisible false make the selector append a "..." button.
            yield return new IActionDefinition[]
            {
                new AIDefaultActionDefinition(Resources.Tone, "tone", EmojiUtils.GetEmoji("ToneProfessional") + Resources.ToneProfessional, Param: "professional", IsVisible: true),
                new AIDefaultActionDefinition(Resources.Tone, "tone", EmojiUtils.GetEmoji("ToneFormal") + Resources.ToneFormal, Param: "formal", IsVisible: true),
                new AIDefaultActionDefinition(Resources.Tone, "tone", EmojiUtils.GetEmoji("ToneFun") + Resources.ToneFun, Param: "fun", IsVisible: true),
                new AIDefaultActionDefinition(Resources.Tone, "tone", EmojiUtils.GetEmoji("ToneFlirt") + Resources.ToneFlirt, Param: "flirt", IsVisible: true),
                new AIDefaultActionDefinition(Resources.Tone, "tone", EmojiUtils.GetEmoji("TonePositive") + Resources.TonePositive, Param: "positive", IsVisible: true),
                new AIDefaultActionDefinition(Resources.Tone, "tone", EmojiUtils.GetEmoji("ToneNegative") + Resources.ToneNegative, Param: "negative", IsVisible: false),
                new AIDefaultActionDefinition(Resources.Tone, "tone", EmojiUtils.GetEmoji("ToneNeutral") + Resources.ToneNeutral, Param: "neutral", IsVisible: false),
            };

            // OfType converts the sequence to the interface type so the row fits the yielded
            // IActionDefinition array; button labels are localized language names.
            if (languages.Length != 0)
            {
                // Every language shares id "translate" and is told apart by param, so each
                // resolves to "translate_<language>".
                yield return languages.Select(x => new AIDefaultActionDefinition(Resources.TranslateTo, "translate", LanguagesProvider.GetLocalizedFullName(x), Param: x, IsVisible: true)).OfType<IActionDefinition>().ToArray();
            }
        }
    }
}
#pragma warning restore RS0030
