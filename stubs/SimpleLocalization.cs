// Working replacement for the localization asset (Assets.SimpleLocalization): reads the English
// column of Localization.csv, the data file that ships with the scripts, once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Assets.SimpleLocalization
{
    public static class LocalizationManager
    {
        private static Dictionary<string, string> _dictionary;

        public static string Localize(string localizationKey)
        {
            if (_dictionary == null)
            {
                _dictionary = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "Localization.csv")).Skip(1)
                    .Select(line => line.Split(',', 2)).ToDictionary(cells => cells[0], cells => cells[1]);
            }
            if (!_dictionary.TryGetValue(localizationKey, out string text))
            {
                throw new KeyNotFoundException("Translation not found: " + localizationKey);
            }
            return text;
        }
    }
}
