// Stand-in for Jotunn, the modding library: its localization manager, holding the tokens that the
// host adds as the game's language files would.
using System.Collections.Generic;

namespace Jotunn.Managers
{
    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        public readonly Dictionary<string, string> Translations = new Dictionary<string, string>();
        public string TryTranslate(string word) => Translations.TryGetValue(word, out var t) ? t : word;
    }
}
