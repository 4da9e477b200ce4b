// Stand-in for the SmartLocalization asset: SmartCultureInfo, the language a LanguageManager can load.
namespace SmartLocalization
{
    public partial class SmartCultureInfo
    {
        public string languageCode;

        public SmartCultureInfo(string languageCode)
        {
            this.languageCode = languageCode;
        }
    }
}
