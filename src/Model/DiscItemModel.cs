/*
 * Describes one disc, with its title, type, volume label, emulation and boot image, along with the
 * file sets it contains. The constructor sets every string, including the inherited ID and
 * ParentID, to empty and starts with an empty file-set list.
 */
using System.Collections.Generic;
using RENVEBEX.Base;
namespace RENVEBEX.Model
{
    public class DiscItemModel : BaseItemModel
    {
        public string Emulation { get; set; }
        public string DiscTitle { get; set; }
        public string DiscType { get; set; }
        public string VolumeLabel { get; set; }
        public string BootImage { get; set; }
        public List<FileSetItemModel> FileSetList { get; set; }

        public DiscItemModel()
        {
            this.FileSetList = new List<FileSetItemModel>();
            this.Emulation = string.Empty;
            this.DiscTitle = string.Empty;
            this.DiscType = string.Empty;
            this.VolumeLabel = string.Empty;
            this.BootImage = string.Empty;
            this.ParentID = string.Empty;
            this.ID = string.Empty;
        }
        /// <summary>
        /// Adds nothing to the text produced by the base class.
        /// </summary>
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
