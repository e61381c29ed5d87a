/*
 * Appends URL-encoded name=value pairs to a URI string, putting them before any '#' fragment and
 * starting with '?' or '&' depending on whether a query is already there. The public overload
 * rejects nulls and wraps its single pair in a collection for the private overload, which does the
 * splitting and building.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.Encodings.Web;

namespace VoiceHotKey.Utils;

public static class QueryHelpers
{
    public static string AddQueryString(string uri, string name, string value)
    {
        if (uri is null)
        {
            throw new ArgumentNullException(nameof(uri));
        }

        if (name is null)
        {
            throw new ArgumentNullException(nameof(name));
        }

        if (value is null)
        {
            throw new ArgumentNullException(nameof(value));
        }

        return AddQueryString(uri, [new KeyValuePair<string, string>(name, value)]);
    }

    private static string AddQueryString(string uri, IEnumerable<KeyValuePair<string, string>> queryString)
    {
        if (uri is null)
        {
            throw new ArgumentNullException(nameof(uri));
        }

        if (queryString is null)
        {
            throw new ArgumentNullException(nameof(queryString));
        }

        var anchorIndex = uri.IndexOf('#');
        var uriToBeAppended = uri;
        var anchorText = "";

        // If there is an anchor, then the query string must be inserted before its first occurrence.
        if (anchorIndex != -1)
        {
            anchorText = uri.Substring(anchorIndex);
            uriToBeAppended = uri.Substring(0, anchorIndex);
        }

        // The '?' search covers only the part before the fragment, so a '?' inside the fragment
        // doesn't count as an existing query.
        var queryIndex = uriToBeAppended.IndexOf('?');
        var hasQuery = queryIndex != -1;

        var sb = new StringBuilder();
        sb.Append(uriToBeAppended);

        foreach (var parameter in queryString)
        {
            // The first pair starts with '?' only when there was no query yet; for example
            // "a?x=1#top" with ("b", "c d") gives "a?x=1&b=c%20d#top".
            sb.Append(hasQuery ? '&' : '?');
            sb.Append(UrlEncoder.Default.Encode(parameter.Key));
            sb.Append('=');
            sb.Append(UrlEncoder.Default.Encode(parameter.Value));
            hasQuery = true;
        }

        sb.Append(anchorText);
        return sb.ToString();
    }
}
