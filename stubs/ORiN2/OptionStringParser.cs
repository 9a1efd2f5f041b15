// Stand-in for the ORiN2 SDK's ORiN2.CAO.Provider.Utility.OptionStringParser.
using System;
using System.Collections.Generic;

namespace ORiN2.CAO.Provider.Utility
{
    /// <summary>
    /// Parses an option string of the form <c>Key=Value,Key=Value</c>.
    /// </summary>
    public class OptionStringParser
    {
        private readonly Dictionary<string, string> _options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public OptionStringParser(string option)
        {
            foreach (var item in (option ?? string.Empty).Split(','))
            {
                int separator = item.IndexOf('=');
                if (separator < 0)
                {
                    continue;
                }
                this._options[item.Substring(0, separator).Trim()] = item.Substring(separator + 1).Trim();
            }
        }

        /// <summary>
        /// The key's value with surrounding spaces trimmed, or null for a key that is absent.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return this._options.TryGetValue(key, out var value) ? value : null;
            }
        }
    }
}
