/*
 * Reads and writes typed settings through a platform service resolved by DependencyService,
 * falling back to Application.Current.Properties for reads until the platform store is marked
 * active. Each setter writes its value and then sets the "DorreLin_StoreSettings_Active" flag in
 * the platform store. The getters check that flag and cache a true result in a static field, so
 * later reads skip the check and go straight to the platform store.
 */
using Xamarin.Forms;

namespace DorreLin
{
    internal static class StoreSettings
    {
        /// <summary>
        /// Set to true once the flag is seen and never reset. A false result is not cached, so the
        /// flag is read again on each call until a setter has run.
        /// </summary>
        static bool bIsActive = false;

        public static string GetString(string key)
        {
            if (bIsActive) return DependencyService.Get<IStoreSettings>().ReadString(key);
            // Until any setter has written the flag, reads fall through to the application
            // properties dictionary with a type-specific default.
            if (DependencyService.Get<IStoreSettings>().ReadBool("DorreLin_StoreSettings_Active"))
            {
                bIsActive = true;
                return DependencyService.Get<IStoreSettings>().ReadString(key);
            }
            else return GetDictionaryEntry<string>(key, "");
        }
        public static bool GetBool(string key)
        {
            if (bIsActive) return DependencyService.Get<IStoreSettings>().ReadBool(key);
            if (DependencyService.Get<IStoreSettings>().ReadBool("DorreLin_StoreSettings_Active"))
            {
                bIsActive = true;
                return DependencyService.Get<IStoreSettings>().ReadBool(key);
            }
            else
                return GetDictionaryEntry<bool>(key, false);
        }
        /// <summary>
        /// Setting values are stored negated, so SetBoolInverse(k, true) writes false and this
        /// returns true again. On the dictionary path a missing key yields true.
        /// </summary>
        public static bool GetBoolInverse(string key)
        {
            if (bIsActive) return !DependencyService.Get<IStoreSettings>().ReadBool(key);
            if (DependencyService.Get<IStoreSettings>().ReadBool("DorreLin_StoreSettings_Active"))
            {
                bIsActive = true;
                return !DependencyService.Get<IStoreSettings>().ReadBool(key);
            }
            else
                return GetDictionaryEntry<bool>(key, true);
        }
        public static int GetInt(string key, int def_value)
        {
            int res;
            if (bIsActive) res = DependencyService.Get<IStoreSettings>().ReadInt(key);
            else if (DependencyService.Get<IStoreSettings>().ReadBool("DorreLin_StoreSettings_Active"))
            {
                bIsActive = true;
                res = DependencyService.Get<IStoreSettings>().ReadInt(key);
            }
            else
                res = GetDictionaryEntry<int>(key, 0);
            // Zero means "unset": after SetInt("x", 0), GetInt("x", 5) returns 5, so a stored 0
            // reads back only when def_value is 0.
            if (res == 0) res = def_value;
            return res;
        }
        public static byte GetByte(string key, byte def_value)
        {
            byte res;
            if (bIsActive) res = DependencyService.Get<IStoreSettings>().ReadByte(key);
            else if (DependencyService.Get<IStoreSettings>().ReadBool("DorreLin_StoreSettings_Active"))
            {
                bIsActive = true;
                res = DependencyService.Get<IStoreSettings>().ReadByte(key);
            }
            else
                res = GetDictionaryEntry<byte>(key, 0);
            // Same zero rule as GetInt: a stored 0 is replaced by def_value.
            if (res == 0) res = def_value;
            return res;
        }
        public static void SetString(string key, string value)
        {
            DependencyService.Get<IStoreSettings>().WriteString(key, value);
            // The flag is written after the value, so the next read switches to the platform store
            // and finds this value.
            DependencyService.Get<IStoreSettings>().WriteBool("DorreLin_StoreSettings_Active", true);
        }
        public static void SetBool(string key, bool value)
        {
            DependencyService.Get<IStoreSettings>().WriteBool(key, value);
            DependencyService.Get<IStoreSettings>().WriteBool("DorreLin_StoreSettings_Active", true);
        }
        public static void SetBoolInverse(string key, bool value)
        {
            DependencyService.Get<IStoreSettings>().WriteBool(key, !value);
            DependencyService.Get<IStoreSettings>().WriteBool("DorreLin_StoreSettings_Active", true);
        }
        public static void SetInt(string key, int value)
        {
            DependencyService.Get<IStoreSettings>().WriteInt(key, value);
            DependencyService.Get<IStoreSettings>().WriteBool("DorreLin_StoreSettings_Active", true);
        }
        public static void SetByte(string key, byte value)
        {
            DependencyService.Get<IStoreSettings>().WriteByte(key, value);
            DependencyService.Get<IStoreSettings>().WriteBool("DorreLin_StoreSettings_Active", true);
        }
        /// <summary>
        /// The cast unboxes the stored object, so a value stored under another type (an int read as
        /// byte) throws InvalidCastException.
        /// </summary>
        static T GetDictionaryEntry<T>(string key, T defaultValue)
        {
            var properties = Application.Current.Properties;
            if (properties.ContainsKey(key))
                return (T)properties[key];
            else return defaultValue;
        }
        static void SetDictionaryEntry<T>(string key, T value)
        {
            Application.Current.Properties[key] = value;
        }
    }
}
