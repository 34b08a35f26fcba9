/*
 * Key-value settings store with a write and a read for string, bool, byte and int values.
 */
namespace DorreLin
{
    public interface IStoreSettings
    {
        void WriteString(string key, string value);
        string ReadString(string key);
        void WriteBool(string key, bool value);
        bool ReadBool(string key);
        void WriteByte(string key, byte value);
        byte ReadByte(string key);
        void WriteInt(string key, int value);
        int ReadInt(string key);
    }
}
