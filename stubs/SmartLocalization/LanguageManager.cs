// Stand-in for the SmartLocalization asset: LanguageManager, the text service of the game.
// It reads the language file that ships with the game, a Resources text asset in the asset's
// .resx form (<data name="key"><value>text</value></data>), one file per language code.
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace SmartLocalization
{
    public partial class LanguageManager : MonoBehaviour
    {
        public const string LanguageFilePath = "SmartLocalizationLanguage/Language.";
        public const string DefaultLanguage = "en";

        private static LanguageManager s_instance;
        private readonly Dictionary<string, string> m_texts = new Dictionary<string, string>();
        private SmartCultureInfo m_loadedCulture;

        public bool VerboseLogging { get; set; }

        public static LanguageManager Instance
        {
            get
            {
                if (s_instance == null)
                {
                    GameObject go = new GameObject("LanguageManager");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<LanguageManager>();
                    s_instance.ChangeLanguage(s_instance.GetCultureInfo(DefaultLanguage));
                }
                return s_instance;
            }
        }

        /// <summary>
        /// Null when no language file ships for the code.
        /// </summary>
        public SmartCultureInfo GetCultureInfo(string languageCode)
        {
            return Resources.Load<TextAsset>(LanguageFilePath + languageCode) != null ? new SmartCultureInfo(languageCode) : null;
        }

        /// <summary>
        /// A language that does not ship (null) keeps the loaded one.
        /// </summary>
        public void ChangeLanguage(SmartCultureInfo cultureInfo)
        {
            if (cultureInfo == null)
            {
                Debug.LogError("LanguageManager: no such language, keeping " + (m_loadedCulture != null ? m_loadedCulture.languageCode : "none"));
                return;
            }
            if (m_loadedCulture != null && m_loadedCulture.languageCode == cultureInfo.languageCode)
            {
                return;
            }

            XmlDocument document = new XmlDocument();
            document.LoadXml(Resources.Load<TextAsset>(LanguageFilePath + cultureInfo.languageCode).text);
            m_texts.Clear();
            foreach (XmlElement data in document.GetElementsByTagName("data"))
            {
                m_texts[data.GetAttribute("name")] = data["value"] != null ? data["value"].InnerText : string.Empty;
            }
            m_loadedCulture = cultureInfo;
        }

        public bool HasKey(string key)
        {
            return m_texts.ContainsKey(key);
        }

        /// <summary>
        /// Null for a key the language file lacks, as in the asset.
        /// </summary>
        public string GetTextValue(string key)
        {
            string text;
            if (m_texts.TryGetValue(key, out text))
            {
                return text;
            }
            if (VerboseLogging)
            {
                Debug.LogWarning("LanguageManager: no text for key " + key);
            }
            return null;
        }
    }
}
