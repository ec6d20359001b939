/*
 * Holds the game-wide settings that other code reads: build environment, distribution channel,
 * target OS and UI language, plus flags derived from them. Init must run before the flags or
 * Language are read. It fixes the environment and channel, picks the OS from the running platform,
 * and restores the saved language or derives one from the device language. Setting Language after
 * that saves the choice locally, so it survives restarts.
 */
using UnityEngine;
using Fenleno.Utils;
using Debug = UnityEngine.Debug;

namespace Torrevan.Common
{
    public static class CommonEnv
    {
        private const string KEY_LANGUAGE = "KEY_LANGUAGE";

        public static Environment Environment { get; set; }

        /// <summary>
        /// Lowercases the enum's string form and keeps its first three characters; that string must
        /// have at least three characters or Substring throws.
        /// </summary>
        public static string EnvironmentShortName => Tool.GetEnumStrValue(Environment).ToLower().Substring(0, 3);

        private static Language language;

        public static Language Language
        {
            get => language;
            set
            {
                language = value;
                // Stored as its int value under KEY_LANGUAGE, which Init reads back on the next
                // start.
                DataTool.SaveLocalIntData(KEY_LANGUAGE, (int)language);
            }
        }
        
        public static Channel Channel;

        public static OS os;

        public static void Init()
        {
            Environment = Environment.Publish;
            Channel = Channel.Fenleno;
            os = Application.platform == RuntimePlatform.IPhonePlayer
                      ? OS.iOS
                      : Application.platform == RuntimePlatform.Android
                          ? OS.Android
                          : OS.Android;

            // -1 means no language was ever saved; then simplified Chinese devices get language 1
            // and all other devices get 0.
            int localIntLanguage = DataTool.LoadLocalIntData(KEY_LANGUAGE, -1);
            if (localIntLanguage == -1)
            {
                if (Application.systemLanguage == SystemLanguage.ChineseSimplified)
                {
                    localIntLanguage = 1;
                }
                else
                {
                    localIntLanguage = 0;
                }
            }
            // Writes the field directly, so restoring the value does not save it again.
            language = (Language)localIntLanguage;
        }

        public static bool IsSkipLogin => Channel == Channel.Welmerel;
        public static bool IsAntiAddictionEnabled => Application.isMobilePlatform && Channel == Channel.Fenleno;
        public static bool IsInternal => Channel == Channel.Welmerel;
        /// <summary>
        /// Logs show in the editor, or in any build whose environment is not Publish.
        /// </summary>
        public static bool IsShowLog => Application.isEditor || Environment != Environment.Publish;
    }
}
