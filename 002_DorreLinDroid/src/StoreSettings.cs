/*
 * Implements the app's IStoreSettings, registered with the Forms dependency service, on the
 * default shared preferences of the Forms context. Writes use Apply, which updates the in-memory
 * values at once and saves to disk in the background. Reads of missing keys return "", false or 0.
 * Bytes are stored as ints, so a value written by WriteByte or WriteInt under the same key can be
 * read back by either ReadByte or ReadInt.
 */
using DorreLin.Droid;
using System.Text;
using Android.Content;
using Android.Preferences;
using Xamarin.Forms;

[assembly: Dependency(typeof(DorreLin.Droid.StoreSettings))]
namespace DorreLin.Droid
{
    public class StoreSettings : IStoreSettings
    {
        public void WriteString(string key, string value)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Forms.Context).Edit();

            editor.PutString(key, value);
            editor.Apply();
        }

        public string ReadString(string key)
        {
            return PreferenceManager.GetDefaultSharedPreferences(Forms.Context).GetString(key, "");
        }

        public void WriteBool(string key, bool value)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Forms.Context).Edit();

            editor.PutBoolean(key, value);
            editor.Apply();
        }

        public bool ReadBool(string key)
        {
            return PreferenceManager.GetDefaultSharedPreferences(Forms.Context).GetBoolean(key, false);
        }

        public void WriteByte(string key, byte value)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Forms.Context).Edit();

            editor.PutInt(key, value);
            editor.Apply();
        }

        public byte ReadByte(string key)
        {
            // The cast keeps only the low eight bits, so 300 saved by WriteInt reads back as 44.
            int intValue = PreferenceManager.GetDefaultSharedPreferences(Forms.Context).GetInt(key, 0);
            return (byte)intValue;
        }

        public void WriteInt(string key, int value)
        {
            ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(Forms.Context).Edit();

            editor.PutInt(key, value);
            editor.Apply();
        }

        public int ReadInt(string key)
        {
            return PreferenceManager.GetDefaultSharedPreferences(Forms.Context).GetInt(key, 0);
        }
    }
}
