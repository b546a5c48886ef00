/*
 * Stand-in for MelonLoader, which no registry serves: the mod base class with its logger (to the
 * console), the assembly attributes, and preferences whose entries take their value from a plain
 * UserData/MelonPreferences.cfg ("[Category]" lines, then "Entry = value") when it holds them.
 */
using System;
using System.IO;
using System.Reflection;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// Only the name is kept, and the version and author are dropped, while MelonLoader's
        /// attribute exposes all three.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonGameAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are ignored here, while MelonLoader's attribute keeps the developer and
        /// game name it uses to match the game.
        /// </summary>
        public MelonGameAttribute(string developer = null, string name = null) { }
    }

    public abstract class MelonMod
    {
        protected MelonMod()
        {
            LoggerInstance = new MelonLogger.Instance(GetType().Assembly.GetCustomAttribute<MelonInfoAttribute>()?.Name ?? GetType().Name);
        }
        public MelonLogger.Instance LoggerInstance { get; }
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnSceneWasUnloaded(int buildIndex, string sceneName) { }
    }

    public static class MelonLogger
    {
        public sealed class Instance
        {
            private readonly string _name;
            public Instance(string name) { _name = name; }
            public void Msg(string text) => Write("", text);
            public void Warning(string text) => Write("WARNING ", text);
            public void Error(string text) => Write("ERROR ", text);
            private void Write(string level, string text) => Console.Out.WriteLine($"[{_name}] {level}{text}");
        }
    }

    public static class MelonPreferences
    {
        public static string FilePath => Path.Combine("UserData", "MelonPreferences.cfg");
        public static MelonPreferences_Category CreateCategory(string identifier) => new MelonPreferences_Category(identifier);

        // The value written under [category] for the entry, or null when the file or line is missing.
        internal static string ReadValue(string category, string entry)
        {
            if (!File.Exists(FilePath)) return null;
            string section = null;
            foreach (string raw in File.ReadAllLines(FilePath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2).Trim(); continue; }
                int eq = line.IndexOf('=');
                if (section == category && eq > 0 && line.Substring(0, eq).Trim() == entry) return line.Substring(eq + 1).Trim().Trim('"');
            }
            return null;
        }
    }

    public sealed class MelonPreferences_Category
    {
        public MelonPreferences_Category(string identifier) { Identifier = identifier; }
        public string Identifier { get; }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null)
        {
            string saved = MelonPreferences.ReadValue(Identifier, identifier);
            // Plain "Entry = value" lines are read through Convert.ChangeType, unlike the TOML
            // file that MelonLoader itself reads.
            T value = saved == null ? default_value : (T)Convert.ChangeType(saved, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
            return new MelonPreferences_Entry<T> { Value = value };
        }
    }

    public sealed class MelonPreferences_Entry<T>
    {
        public T Value { get; set; }
    }
}
