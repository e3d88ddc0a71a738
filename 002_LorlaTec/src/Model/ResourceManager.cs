using System;
using System.Linq;
using System.Windows;

namespace LorlaTec.Model
{
    /// <summary>
    /// 资源管理类
    /// </summary>
    public class ResourceManager
    {
        /// <summary>
        /// Lazily created singleton. The second null check inside the lock stops two threads that
        /// both saw null from creating two instances.
        /// </summary>
        private static ResourceManager _current = null;

        private static readonly object _lock = new object();

        public static ResourceManager Current
        {
            get
            {
                if (_current == null)
                {
                    lock (_lock)
                    {
                        if (_current == null)
                        {
                            _current = new ResourceManager();
                        }
                    }
                }

                return _current;
            }
        }

        /// <summary>
        /// The language dictionary is the first merged dictionary containing the key
        /// "RealTimeMonitoring", so every language file must define that key. It returns null when
        /// none does.
        /// </summary>
        private ResourceDictionary GetLanguageResourceDictionary()
        {
            return Application.Current.Resources.MergedDictionaries.Where(dictionary => dictionary.Contains("RealTimeMonitoring")).FirstOrDefault() as ResourceDictionary;
        }


        private Uri GetThemeSource()
        {
            var languageDictionary = GetLanguageResourceDictionary(); ;
            if (languageDictionary == null)
            {
                return null;
            }

            return languageDictionary.Source;
        }

        /// <summary>
        /// Removes the current language dictionary and appends the new one. Later merged
        /// dictionaries win lookups in WPF, so the new language takes precedence.
        /// </summary>
        public void SetLanguageSource(Uri source)
        {
            var languageDictionary = GetLanguageResourceDictionary();
            var appResource = Application.Current.Resources.MergedDictionaries;

            if (languageDictionary != null)
            {
                appResource.Remove(languageDictionary);
            }

            appResource.Add(new ResourceDictionary { Source = source });
        }

        public Uri LanguageSource
        {
            get { return GetThemeSource(); }
            // A null assignment is ignored and the current language stays loaded.
            set
            {
                if (value != null)
                {
                    SetLanguageSource(value);
                }
            }
        }

        /// <summary>
        /// Returns string.Empty when no language dictionary is loaded, the key is absent or its
        /// entry is not a string.
        /// </summary>
        public string GetStringResourceByKey(string key)
        {
            string result = string.Empty;
            var languageDictionary = GetLanguageResourceDictionary();

            if (languageDictionary == null)
            {
                return result;
            }

            foreach (var k in languageDictionary.Keys)
            {
                var entry = languageDictionary[k.ToString()];
                if (entry is string && k.ToString() == key)
                {
                    result = entry.ToString();
                    break;
                }
            }

            return result;
        }
    }
}
