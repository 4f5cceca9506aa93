/*
 * Holds a saved culture name, such as "en", as one settable property.
 */
namespace CalsaTra.Localization
{
    public class LanguageSetting
    {
        public string CultureName { get; set; }
    }
}
