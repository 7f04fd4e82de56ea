/*
 * Holds constant web paths for a bootstrap script and a set of colour theme stylesheets, and maps
 * the value of a theme cookie to one of those stylesheet paths.
 */
namespace WelreTor
{
    public class MyTheme
    {
        public const bool IE8_OVERRIDEJS = true;

        public const string EXT42_BOOTSTRAP = "/webui/ext42/bootstrap.js";

        public const string EXTCSS_BLUE = "/webui/mytheme/c2blue/theme-blue-all.css";
        public const string EXTCSS_GRAY = "/webui/mytheme/c2gray/theme-gray-all.css";
        public const string EXTCSS_CLASSIC = "/webui/mytheme/c2classic/theme-classic-all.css";

        public const string EXTCSS_GREEN = "/webui/mytheme/c2lime/theme-green-all.css";
        public const string EXTCSS_SKY = "/webui/mytheme/c2sky/theme-sky-all.css";
		public const string EXTCSS_ORANGE = "/webui/mytheme/c2orange/theme-orange-all.css";
		public const string EXTCSS_RED = "/webui/mytheme/c2red/theme-red-all.css";
		public const string EXTCSS_MAUVE = "/webui/mytheme/c2mauve/theme-mauve-all.css";
		public const string EXTCSS_STEEL = "/webui/mytheme/c2steel/theme-steel-all.css";
		public const string EXTCSS_OLIVE = "/webui/mytheme/c2olive/theme-olive-all.css";
		public const string EXTCSS_PINK = "/webui/mytheme/c2pink/theme-pink-all.css";
		public const string EXTCSS_TEAL = "/webui/mytheme/c2teal/theme-teal-all.css";

		public static string GetThemeStringByCookieValue(System.Web.HttpCookie mytheme)
		{
			// Steel is the fallback: it is kept when the cookie is absent, when its Value is null,
			// or when the value matches none of the names below, so "purple" returns EXTCSS_STEEL.
			string EXTCSSTHEME = EXTCSS_STEEL;
			if (mytheme != null)
			{
				// Matching is exact and case-sensitive, so "Gray" does not match "gray". Some
				// names share a sheet: "classic" and "mtsteel" give steel, "blue" and "legacy"
				// give blue, and "mtblue" gives sky.
				if (mytheme.Value == "gray")
					EXTCSSTHEME = EXTCSS_GRAY;
				else if (mytheme.Value == "classic")
					EXTCSSTHEME = EXTCSS_STEEL;
				else if (mytheme.Value == "blue")
					EXTCSSTHEME = EXTCSS_BLUE;
				else if (mytheme.Value == "mtgreen")
					EXTCSSTHEME = EXTCSS_GREEN;
				else if (mytheme.Value == "mtblue")
					EXTCSSTHEME = EXTCSS_SKY;
				else if (mytheme.Value == "mtorange")
					EXTCSSTHEME = EXTCSS_ORANGE;
				else if (mytheme.Value == "mtred")
					EXTCSSTHEME = EXTCSS_RED;
				else if (mytheme.Value == "mtmauve")
					EXTCSSTHEME = EXTCSS_MAUVE;
				else if (mytheme.Value == "mtsteel")
					EXTCSSTHEME = EXTCSS_STEEL;
				else if (mytheme.Value == "mtolive")
					EXTCSSTHEME = EXTCSS_OLIVE;
				else if (mytheme.Value == "mtpink")
					EXTCSSTHEME = EXTCSS_PINK;
				else if (mytheme.Value == "mtteal")
					EXTCSSTHEME = EXTCSS_TEAL;
				else if (mytheme.Value == "legacy")
					EXTCSSTHEME = EXTCSS_BLUE;
			}
			else
				EXTCSSTHEME = EXTCSS_STEEL;

			// Every branch assigns one of the EXTCSS_ constants, so the result is never null.
			return EXTCSSTHEME;
		}		
    }
}
