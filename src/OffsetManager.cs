namespace Solvovio
{
    internal static class OffsetManager
    {
        /// <summary>
        /// Reads count bytes as a little-endian number whose most significant byte is at index,
        /// so the bytes index - count + 1 to index are read.
        /// </summary>
        public static uint Swap_Bytes(byte[] data, int index, int count) {
            uint value = 0;
            for (int i = index; i > index - count; i--) {
                value = (value << 8) | data[i];
            }
            return value;
        }

        /// <summary>
        /// The count lowest bytes of value, least significant first, as Swap_Bytes reads them back.
        /// </summary>
        public static byte[] Flip_Values(uint value, ushort count) {
            byte[] bytes = new byte[count];
            for (int i = 0; i < count; i++) {
                bytes[i] = (byte)(value >> (8 * i));
            }
            return bytes;
        }
    }
}
