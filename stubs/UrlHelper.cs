// Stand-in for the host program's URL helper: finds the first web address in a text.
using System;
using System.Text.RegularExpressions;

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class UrlHelper
    {
        private static readonly Regex _Url = new Regex(@"https?://[^\s""'<>]+", RegexOptions.IgnoreCase);

        public static Uri ExtractUrl(string text)
        {
            var match = _Url.Match(text ?? "");
            return match.Success && Uri.TryCreate(match.Value, UriKind.Absolute, out var url) ? url : null;
        }
    }
}
