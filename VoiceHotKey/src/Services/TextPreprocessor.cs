using System.Text.RegularExpressions;
using NLog;
using VoiceHotKey.Settings;

namespace VoiceHotKey;

/// <summary>
/// Applies the user's substitutions, in their order and without regard to case, to a dictated text.
/// </summary>
internal class TextPreprocessor
{
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly IAppOptionsManager _appOptionsManager;

    public TextPreprocessor(IAppOptionsManager appOptionsManager)
    {
        _appOptionsManager = appOptionsManager;
    }

    public string Process(string text)
    {
        foreach (var pair in _appOptionsManager.Substitutions.Load().Items.ToArray())
        {
            if (pair.IsEmpty())
            {
                continue;
            }

            if (SubstitutionPair.TryGetRegEx(pair.Match, out var regex))
            {
                try
                {
                    text = new ReplacePattern(pair.Replace ?? string.Empty).Apply(new Regex(regex, RegexOptions.IgnoreCase), text);
                }
                catch (ArgumentException e)
                {
                    Logger.Warn(e, "Skipped the substitution {match}", pair.Match);
                }
            }
            else
            {
                text = text.Replace(pair.Match, pair.Replace ?? string.Empty, StringComparison.OrdinalIgnoreCase);
            }
        }

        return text;
    }
}
