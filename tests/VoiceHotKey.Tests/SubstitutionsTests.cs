/*
 * Runs TextPreprocessor with a single rule per case. The cases show that plain rules match
 * regardless of case, that slash-wrapped rules are regular expressions, and that a slash-wrapped
 * replacement takes back-references and \U…\E for upper case.
 */
using VoiceHotKey.Settings;
using Xunit;

namespace VoiceHotKey.Tests;

public class SubstitutionsTests
{
    /// <summary>
    /// "$1" in the input stays literal, a plain replacement replaces the whole match, and an
    /// invalid pattern such as "/([a-z/" leaves the text unchanged.
    /// </summary>
    [Theory]
    [InlineData("teh", "the", "teh cat", "the cat")]
    [InlineData("SECONDS", "secs", "2 Seconds", "2 secs")]
    [InlineData(@"/\d+/", "#", "room 42, floor 3", "room #, floor #")]
    [InlineData(@"/OF (\w+)/", "by", "2 secs of sound", "2 secs by")]
    [InlineData(@"/(\w+)@(\w+)/", @"/\U\1\E at \2/", "mail bob@home", "mail BOB at home")]
    [InlineData(@"/(\d+)/", @"/<\1>/", "3.26 secs at -6 dB", "<3>.<26> secs at -<6> dB")]
    [InlineData(@"/(\w+)=(\S+)/", @"/\2 for \1/", "tea=$1", "$1 for tea")]
    [InlineData(@"/([a-z/", "x", "a([a-z/b", "a([a-z/b")]
    public void Substitution_changes_the_text(string match, string replace, string text, string expected)
    {
        using var _ = new FreshConfigFolder();
        var options = new AppOptionsManager(new Pathes());
        options.Substitutions.Load().Items.Add(new SubstitutionPair(match, replace));

        Assert.Equal(expected, new TextPreprocessor(options).Process(text));
    }
}
