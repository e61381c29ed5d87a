/*
 * Sorts hot-key keys by the rank that HotKeyValue.KeyOrder gives them; one shared instance serves
 * every caller.
 */
using Avalonia.Input;
using VoiceHotKey.UI.Settings.Fragments.HotKeysEditor;

namespace VoiceHotKey.Settings {
    public class KeyComparer : IComparer<Key> {
        public static readonly KeyComparer Instance = new KeyComparer();

        public int Compare(Key x, Key y) {
            return HotKeyValue.KeyOrder(x) - HotKeyValue.KeyOrder(y);
        }
    }
}
