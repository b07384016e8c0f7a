/*
 * Joins URL path segments with exactly one slash between them, for UriBuilder, Uri and plain
 * strings; every overload ends in the private UrlCombine helper. The UriBuilder methods change the
 * builder itself and return it so calls can be chained.
 */
using System;
using System.Linq;

namespace Evmeto.RunbookStudio.Shared.Extensions
{
    public static class UrlExtensions
    {
        public static UriBuilder AppendPath(this UriBuilder baseUri, params string[] relativePaths)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

            baseUri.Path = Combine(baseUri.Path, relativePaths);
            return baseUri;
        }

        public static UriBuilder ExlcudePort(this UriBuilder baseUri)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

            // In UriBuilder a port of -1 means the scheme's default, so no port appears in the
            // built URI.
            baseUri.Port = -1;
            return baseUri;
        }

        public static UriBuilder SetScheme(this UriBuilder source, string scheme)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }
            source.Scheme = scheme;
            return source;
        }


        public static Uri AppendPath(this Uri baseUri, string path)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

            // AbsoluteUri gives the full escaped form; the joined string is parsed into a new Uri
            // and the original Uri is left unchanged.
            return new Uri(UrlCombine.AppendPath(baseUri.AbsoluteUri, path));
        }

        public static Uri AppendPath(this Uri baseUri, params string[] relativePaths)
        {
            if (baseUri == null)
            {
                throw new ArgumentNullException("baseUri");
            }

            return new Uri(UrlCombine.AppendPath(baseUri.AbsoluteUri, relativePaths));
        }

        public static string AppendPath(this string baseUri, string path)
        {
            return UrlCombine.AppendPath(baseUri, path);
        }

        private static string Combine(this string baseUri, params string[] relativeUrls)
        {
            return UrlCombine.AppendPath(baseUri, relativeUrls);
        }

        private static class UrlCombine
        {
            public static string AppendPath(string baseUri, string relativeUrl)
            {
                if (string.IsNullOrWhiteSpace(baseUri))
                {
                    throw new ArgumentNullException("baseUri");
                }

                // A blank segment returns the base untouched rather than adding a trailing slash.
                if (string.IsNullOrWhiteSpace(relativeUrl))
                {
                    return baseUri;
                }

                // Trimming every trailing slash from the base and every leading one from the
                // segment leaves exactly one: "a//" and "/b" give "a/b".
                baseUri = baseUri.TrimEnd(new[] { '/' });
                relativeUrl = relativeUrl.TrimStart(new[] { '/' });
                return baseUri + "/" + relativeUrl;
            }

            public static string AppendPath(string baseUri, params string[] relativePaths)
            {
                if (string.IsNullOrWhiteSpace(baseUri))
                {
                    throw new ArgumentNullException("baseUri");
                }

                if (relativePaths.Length == 0)
                {
                    return baseUri;
                }

                // Segments fold left to right, each call using the previous result as its base:
                // "a" with ["b","c"] gives "a/b/c".
                return relativePaths.Aggregate(baseUri, AppendPath);
            }
        }
    }
}
