using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using MiniJSON;

namespace WaterToss
{
    /// <summary>
    /// The string table of one culture, read from Resources/WaterTossStrings_{culture}. Each tag is
    /// its own section of the table. A key with no entry formats as the key itself.
    /// </summary>
    public class Localization
    {
        // Member names equal the config "Locale" values.
        public enum CultureType
        {
            EN,
            KR,
            JP,
        }

        public enum Tag
        {
            Default,
            Table,
            Subscript,
        }

        public const string ResourcePrefix = "WaterTossStrings_";

        CultureType culture;
        Dictionary<Tag, Dictionary<string, string>> sections = new Dictionary<Tag, Dictionary<string, string>>();

        /// <summary>
        /// The currency sign before a real-money price.
        /// </summary>
        public string PricePrefix
        {
            get
            {
                switch (culture)
                {
                    case CultureType.KR: return "\u20A9";
                    case CultureType.JP: return "\u00A5";
                    default: return "$";
                }
            }
        }

        public CultureType Culture
        {
            get { return culture; }
        }

        public Localization(CultureType culture)
        {
            this.culture = culture;
            foreach (Tag tag in System.Enum.GetValues(typeof(Tag)))
            {
                sections.Add(tag, new Dictionary<string, string>());
            }

            var raw = Resources.Load(ResourcePrefix + culture) as TextAsset;
            if (raw == null || string.IsNullOrEmpty(raw.text))
            {
                Debug.LogWarning("Localization: no string table for " + culture);
                return;
            }

            var root = Json.Deserialize(raw.text) as Dictionary<string, object>;
            if (root == null)
            {
                Debug.LogError("Localization: string table for " + culture + " does not parse");
                return;
            }

            foreach (var pair in root)
            {
                Tag tag;
                var entries = pair.Value as Dictionary<string, object>;
                if (entries == null || !System.Enum.TryParse(pair.Key, out tag))
                {
                    continue;
                }

                foreach (var entry in entries)
                {
                    sections[tag][entry.Key] = entry.Value as string;
                }
            }
        }

        public string Get(string key)
        {
            return Format(Tag.Default, key);
        }

        /// <summary>
        /// Replaces the text of every NGUI label under root that is a key of the table.
        /// </summary>
        public void ReplaceNGUI(Transform root)
        {
            foreach (var label in root.GetComponentsInChildren<UILabel>(true))
            {
                label.text = Format(label.text);
            }
        }

        public string Format(string key, params object[] args)
        {
            return Format(Tag.Default, key, args);
        }

        public string Format(uint hashedKey, params object[] args)
        {
            return Format(Tag.Default, hashedKey, args);
        }

        /// <summary>
        /// Hashed keys are looked up by their decimal text.
        /// </summary>
        public string Format(Tag tag, uint hashedKey, params object[] args)
        {
            return Format(tag, hashedKey.ToString(CultureInfo.InvariantCulture), args);
        }

        public string Format(Tag tag, string key, params object[] args)
        {
            if (key == null)
            {
                return string.Empty;
            }

            string text;
            if (!sections[tag].TryGetValue(key, out text) || text == null)
            {
                return key;
            }

            if (args == null || args.Length == 0)
            {
                return text;
            }

            return string.Format(text, args);
        }
    }
}
