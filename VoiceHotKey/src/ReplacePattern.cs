/*
 * Parses a replacement string into literal-text and group-reference tokens and applies them to
 * regex matches. The constructor asks Settings.SubstitutionPair.TryGetRegEx whether the input is a
 * pattern; if not, the raw input is kept for an ordinary Regex.Replace call. Otherwise it scans
 * backslash escapes: a digit inserts a group, U, L and E switch casing for later tokens, n and r
 * insert line breaks, and any other escaped character is kept literally. Apply then builds each
 * match's replacement by walking the tokens in order.
 */
using System.Reactive;
using System.Text.RegularExpressions;
using DynamicData.Binding;
using ReactiveUI;

namespace VoiceHotKey;

using System;
using System.Collections.Generic;
using System.Text;
using Utils;

public enum PatternTokenCase
{
    Default,
    Upper,
    Lower
}

public class ReplacePatternToken
{
    public string Text { get; set; } = string.Empty;
    public PatternTokenCase Case { get; set; }
    public int Group { get; set; }
    public PatternTokenType Type { get; set; }

    /// <summary>
    /// Upper and Lower use invariant-culture casing; Default and any unknown value return the input
    /// unchanged.
    /// </summary>
    public static string ToProperCase(string input, PatternTokenCase @case)
    {
        switch (@case)
        {
            case (PatternTokenCase.Default):
                return input;
            case (PatternTokenCase.Upper):
                return input.ToUpperInvariant();
            case (PatternTokenCase.Lower):
                return input.ToLowerInvariant();
            default:
                return input;
        }
    }
}

public class ReplacePattern
{
    /// <summary>
    /// Ordered tokens read by Apply; filled only when the input is recognised as a pattern.
    /// </summary>
    private readonly List<ReplacePatternToken> _tokens = new();
    /// <summary>
    /// Either the raw input or the text returned by TryGetRegEx; the parser scans and slices this
    /// string.
    /// </summary>
    private readonly string _replaceText;
    public PatternType Type { get; }

    public ReplacePattern(string input)
    {
        // Null is treated as an empty replacement.
        input ??= string.Empty;
        // Unrecognised input is stored as is and Type stays unset.
        if (!Settings.SubstitutionPair.TryGetRegEx(input, out var regEx))
        {
            _replaceText = input;
            return;
        }

        _replaceText = regEx;


        // startIndex marks where the pending literal run begins that has not yet been emitted.
        var inSpecialEscape = false;
        var patternTokenCase = PatternTokenCase.Default;
        var startIndex = 0;
        for (var i = 0; i < _replaceText.Length; i++)
        {
            var c = _replaceText[i];
            if (c == '\\')
            {
                // A backslash straight after another completes a double backslash, which yields
                // one literal backslash.
                if (inSpecialEscape)
                {
                    this.AddTextToken(@"\", patternTokenCase);
                    inSpecialEscape = false;
                    startIndex = i + 1;
                }
                else
                {
                    // Flushes the literal run before the backslash, e.g. for "ab\1" the backslash
                    // at index 2 emits "ab" with the current case.
                    this.AddTextToken(startIndex, i, patternTokenCase);
                    inSpecialEscape = true;
                    startIndex = i+1;
                }
            }
            else if (inSpecialEscape)
            {
                if (char.IsDigit(c))
                {
                    // Only one digit is read, so "\12" means group 1 followed by a literal "2".
                    this.AddGroupToken(c - '0', patternTokenCase);
                }
                else
                {
                    switch (c)
                    {
                        // Case switches apply to every later text and group token until an E
                        // escape; tokens already emitted keep their case.
                        case 'L':
                            patternTokenCase = PatternTokenCase.Lower;
                            break;
                        case 'E':
                            patternTokenCase = PatternTokenCase.Default;
                            break;
                        case 'U':
                            patternTokenCase = PatternTokenCase.Upper;
                            break;
                        case 'n':
                            // Line breaks ignore the active case.
                            this.AddTextToken("\n", PatternTokenCase.Default);
                            break;
                        case 'r':
                            this.AddTextToken("\r", PatternTokenCase.Default);
                            break;
                        default:
                            // Any other escaped character, such as a dollar sign, is kept
                            // literally with the current case.
                            this.AddTextToken(c.ToString(), patternTokenCase);
                            break;
                    }
                }

                inSpecialEscape = false;
                startIndex = i+1;
            }
        }

        // With no backslash at all, startIndex is still 0 and nothing was emitted, so the
        // constructor returns with no tokens and Type unset.
        if (_tokens.Count == 0 && startIndex == 0)
            return;
        
        this.Type = PatternType.Pattern;
        // Emits the trailing literal run; a lone backslash at the very end is dropped because its
        // escape never completes.
        this.AddTextToken(startIndex, _replaceText.Length, patternTokenCase);
    }

    private void AddTextToken(string text, PatternTokenCase @case)
    {
        // Empty text adds no token.
        if(string.IsNullOrEmpty(text))
            return;
        _tokens.Add(new ReplacePatternToken()
        {
            Type = PatternTokenType.Text,
            Case = @case,
            Text = text
        });
    }
    
    private void AddGroupToken(int group, PatternTokenCase patternTokenCase)
    {
        _tokens.Add(new ReplacePatternToken()
        {
            Type = PatternTokenType.Group,
            Case = patternTokenCase,
            Group = group
        });
    }
    
    private void AddTextToken(int startIndex, int endExclusiveIndex, PatternTokenCase patternTokenCase)
    {
        // An empty range adds nothing, e.g. two escapes in a row leave start equal to end.
        if(startIndex == endExclusiveIndex)
            return;
        this.AddTextToken( _replaceText.Substring(startIndex, endExclusiveIndex - startIndex), patternTokenCase);
    }
    public string Apply(Regex matchRegex, string text)
    {
        // In String mode the stored text goes straight to Regex.Replace, so its own substitutions
        // such as $1 are expanded there.
        if (Type == PatternType.String)
        {
            return matchRegex.Replace(text, _replaceText);
        } 

        // Each match is replaced by the text built from its own groups, and that text is inserted
        // as it is, so a "$" in it stays a "$".
        return matchRegex.Replace(text, match =>
        {
            var sb=new StringBuilder();
            foreach (var token in _tokens)
            {
                switch (token.Type)
                {
                    case PatternTokenType.Text:
                        sb.Append(ReplacePatternToken.ToProperCase(token.Text, token.Case));
                        break;
                    case PatternTokenType.Group:
                        // A group number beyond the regex's group count adds nothing rather than
                        // throwing; an existing group that did not match appends its empty Value.
                        var group = match.Groups.Count > token.Group ? match.Groups[token.Group] : null;
                        if(group != null)
                            sb.Append(ReplacePatternToken.ToProperCase(group.Value, token.Case));
                        break;
                    default:
                        break;
                }
            }

            return sb.ToString();
        });

    }
}
