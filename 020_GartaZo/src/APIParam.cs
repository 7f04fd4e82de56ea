/*
 * Holds one key/value pair, set only in the constructor, and renders it as a URL-encoded key=value
 * fragment. A null or empty value renders as an empty string, dropping the pair instead of
 * producing key=.
 */
using System;
using System.Web;

namespace GartaZo {
    public class APIParam {
        private string key;
        private string value;

        public string Key { get { return key; } }

        public string Value { get { return value; } }

        public APIParam( string key, string value ) {
            this.key = key;
            this.value = value;
        }

        public override string ToString() {
            if (String.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            return HttpUtility.UrlEncode( key ) + "=" + HttpUtility.UrlEncode( value );
        }
    }
}
