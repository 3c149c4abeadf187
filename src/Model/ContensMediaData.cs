/*
 * Holds one media entry as five byte fields that pack into a single 32-bit int. SetValue splits an
 * int into these fields and GetValue rebuilds it, so a value round-trips through the pair.
 */
namespace RENVEBEX.Model
{
    public class ContensMediaData
    {
        public byte FlagMediaStatus { get; set; }

        public byte FlagMediaSelection { get; set; }

        /// <summary>
        /// .Media id
        /// </summary>
        public byte MediaID { get; set; }

        /// <summary>
        /// .Meida set id
        /// </summary>
        public byte MediaSetID { get; set; }

        /// <summary>
        /// .TYPE contents id
        /// </summary>
        public byte ContentsID { get; set; }

        public ContensMediaData()
        {
            ContentsID = 0;
            MediaSetID = 0;
            MediaID = 0;
            FlagMediaSelection = 0;
            FlagMediaStatus = 0;
        }

        public void SetValue(int nValue)
        {
            // Bits 31-24 go to ContentsID, 23-16 to MediaSetID, 15-8 to MediaID, 7-4 to selection
            // and 3-0 to status. For example, 0x01020345 gives 1, 2, 3, 4 and 5.
            ContentsID = (byte)(((nValue & 0xff000000) >> 24) & 0xff);
            MediaSetID = (byte)(((nValue & 0x00ff0000) >> 16) & 0xff);
            MediaID = (byte)(((nValue & 0x0000ff00) >> 8) & 0xff);
            FlagMediaSelection = (byte)(((nValue & 0x000000f0) >> 4) & 0xff);
            FlagMediaStatus = (byte)((nValue & 0x0000000f) & 0xff);
        }

        public int GetValue()
        {
            // Shifts each field back to its slot. A ContentsID of 128 or more sets bit 31, so the
            // returned int is negative.
            return FlagMediaStatus | (FlagMediaSelection << 4) | (MediaID << 8) | (MediaSetID << 16) | (ContentsID << 24);
        }
    }
}
