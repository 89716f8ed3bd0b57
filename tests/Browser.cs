/*
 * Drives the site over HTTP the way a browser would, for the tests. One HttpClient with its own
 * cookie container keeps the session across calls, so SignIn has to run before pages that need a
 * signed-in user. Every GET or postback goes through Send, which stores the status, body, content
 * type, download name and HTML in the public fields and moves Url to where any redirect ended.
 * Post and Callback rebuild the form from the last page's HTML with Fields, so each request
 * carries that page's state, and then apply the caller's values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;

/// <summary>
/// Uses the site as a browser does: a session cookie, GET, a postback with the page's own form
/// fields, a file upload, a client callback.
/// </summary>
public class Browser
{
    /// <summary>
    /// Shared by every request of this browser; its cookie container holds the session cookie, and
    /// redirects are followed before a response is read.
    /// </summary>
    readonly HttpClient http;
    public string Url, Html, ContentType, FileName;
    public HttpStatusCode Status;
    public byte[] Body;

    public Browser(Site site)
    {
        // The base address resolves relative paths such as management/page against the site, and
        // the long timeout lets slow import jobs finish.
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer(), AllowAutoRedirect = true }) { BaseAddress = new Uri(site.BaseUrl), Timeout = TimeSpan.FromMinutes(3) };
    }

    /// <summary>Signs in through the sign-in stand-in with these session values.</summary>
    public Browser SignIn(string user = "1", string company = "COM1", string segment = "1", string exchangeSegment = "1", string settlement = "2026001N", string extra = "")
    {
        // Loading the start page first gives Post a form to read fields from and a Url to post
        // back to.
        Get("Default.aspx");
        var values = new Dictionary<string, string> { ["userid"] = user, ["LastCompany"] = company, ["LastFinYear"] = "2026-2027", ["LastSettNo"] = settlement, ["ExchangeSegmentID"] = exchangeSegment, ["usersegid"] = segment, ["userlastsegment"] = segment };
        // extra is a query-style list such as a=1&b=2; each pair adds a session value or replaces
        // one set above.
        foreach (string pair in extra.Split('&', StringSplitOptions.RemoveEmptyEntries))
            values[pair.Split('=')[0]] = pair.Split('=')[1];
        Post("btnSignIn", values, button: true);
        return this;
    }

    public string Get(string url)
    {
        Url = url;
        return Send(new HttpRequestMessage(HttpMethod.Get, url));
    }

    /// <summary>The page's own fields: inputs, checked boxes and the selected options.</summary>
    public Dictionary<string, string> Fields()
    {
        var fields = new Dictionary<string, string>();
        foreach (Match m in Regex.Matches(Html, @"<input\b[^>]*>", RegexOptions.IgnoreCase))
        {
            string name = Attr(m.Value, "name"), type = (Attr(m.Value, "type") ?? "text").ToLower();
            // Buttons, file pickers and image inputs are left out because a browser sends them
            // only when clicked or chosen; Post adds the clicked button and any files itself.
            if (name == null || type == "submit" || type == "button" || type == "file" || type == "image") continue;
            if ((type == "checkbox" || type == "radio") && !Regex.IsMatch(m.Value, @"\bchecked\b")) continue;
            // A checked box without a value attribute posts on, and other inputs without one post
            // an empty string; values are HTML-decoded because they come from markup, e.g. &amp;
            // becomes &.
            fields[name] = WebUtility.HtmlDecode(Attr(m.Value, "value") ?? (type == "checkbox" ? "on" : ""));
        }
        foreach (Match m in Regex.Matches(Html, @"<select\b[^>]*>(.*?)</select>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
        {
            var options = Regex.Matches(m.Groups[1].Value, @"<option\b[^>]*>", RegexOptions.IgnoreCase).Select(o => o.Value).ToList();
            // Without a selected option the first option counts, as a browser would show it; a
            // select with no options adds no field.
            string chosen = options.FirstOrDefault(o => Regex.IsMatch(o, @"\bselected\b")) ?? options.FirstOrDefault();
            if (chosen != null) fields[Attr(m.Value, "name")] = WebUtility.HtmlDecode(Attr(chosen, "value"));
        }
        foreach (Match m in Regex.Matches(Html, @"<textarea\b[^>]*>(.*?)</textarea>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
            fields[Attr(m.Value, "name")] = WebUtility.HtmlDecode(m.Groups[1].Value);
        return fields;
    }

    /// <summary>
    /// Returns a quoted attribute's value or null when it is absent; group 2 holds a double-quoted
    /// value and group 3 a single-quoted one, so unquoted values are not found.
    /// </summary>
    static string Attr(string tag, string name)
    {
        var m = Regex.Match(tag, @"\b" + name + @"\s*=\s*(""([^""]*)""|'([^']*)')", RegexOptions.IgnoreCase);
        return m.Success ? (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value) : null;
    }

    /// <summary>
    /// Posts the page back: target is the button's name (button: true) or the __EVENTTARGET;
    /// values override the page's fields; files are uploaded as (field name, file name, content).
    /// </summary>
    public string Post(string target, IDictionary<string, string> values = null, bool button = false, string argument = "", params (string field, string name, string content)[] files)
    {
        var fields = Fields();
        // A button postback leaves __EVENTTARGET empty and sends the button's name with a value;
        // any other target is a control postback through __EVENTTARGET with an argument such as
        // CB|Show.
        fields["__EVENTTARGET"] = button ? "" : target;
        fields["__EVENTARGUMENT"] = argument;
        if (button) fields[target] = "x";
        // Applied last, so the caller's values override both the page fields and the event fields
        // set above.
        foreach (var pair in values ?? new Dictionary<string, string>()) fields[pair.Key] = pair.Value;
        var form = new MultipartFormDataContent();
        foreach (var pair in fields) form.Add(new StringContent(pair.Value ?? ""), pair.Key);
        foreach (var file in files) form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(file.content)), file.field, file.name);
        return Send(new HttpRequestMessage(HttpMethod.Post, Url) { Content = form });
    }

    /// <summary>A client callback (ICallbackEventHandler) of the page; gives the result text.</summary>
    public string Callback(string argument)
    {
        // Posts the page's fields plus __CALLBACKID and __CALLBACKPARAM, URL-encoded rather than
        // multipart, and returns the raw answer; it bypasses Send, so Html, Url and the other
        // fields still describe the last page.
        var fields = Fields();
        fields["__CALLBACKID"] = "__Page";
        fields["__CALLBACKPARAM"] = argument;
        var request = new HttpRequestMessage(HttpMethod.Post, Url) { Content = new FormUrlEncodedContent(fields) };
        var response = http.SendAsync(request).Result;
        return response.Content.ReadAsStringAsync().Result;
    }

    string Send(HttpRequestMessage request)
    {
        var response = http.SendAsync(request).Result;
        Status = response.StatusCode;
        Body = response.Content.ReadAsByteArrayAsync().Result;
        ContentType = response.Content.Headers.ContentType?.MediaType;
        FileName = response.Content.Headers.ContentDisposition?.FileName?.Trim('"');
        Html = System.Text.Encoding.UTF8.GetString(Body);
        // After a redirect to another path, Url follows it so the next postback goes to the page
        // actually shown; the query string is ignored, e.g. Url management/x.aspx?a=1 with path
        // /management/x.aspx stays unchanged.
        if (response.RequestMessage.RequestUri.AbsolutePath != "/" + Url.Split('?')[0]) Url = response.RequestMessage.RequestUri.PathAndQuery.TrimStart('/');
        return Html;
    }
}
