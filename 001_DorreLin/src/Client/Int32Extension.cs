namespace DorreLin.Client
{
    public static class Int32Extension
    {
        /// <summary>
        /// Writes the four bytes of value into array at index, least significant byte first, as
        /// the server reads them.
        /// </summary>
        public static void CopyToByteArray(this int value, byte[] array, int index)
        {
            array[index] = (byte)value;
            array[index + 1] = (byte)(value >> 8);
            array[index + 2] = (byte)(value >> 16);
            array[index + 3] = (byte)(value >> 24);
        }
    }
}
