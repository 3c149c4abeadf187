/*
 * Holds one contents entry, with its title, ID, content path and the disc sets that belong to it.
 * The constructor sets its own strings and the inherited ID and ParentID to empty and starts with
 * an empty disc-set list, so none of these is null at first.
 */
using System.Collections.Generic;
using RENVEBEX.Base;

namespace RENVEBEX.Model
{
    public class ContentsItemModel : BaseItemModel
    {
        public string ContentsTitle { get; set; }
        public string ContentsID { get; set; }
        public List<DiscSetItemModel> DiscSetItemList { get; set; }

        public string ContentPath { get; set; }

        public ContentsItemModel()
        {
            DiscSetItemList = new List<DiscSetItemModel>();
            this.ContentsID = string.Empty;
            this.ContentsTitle = string.Empty;
            this.ID = string.Empty;
            this.ParentID = string.Empty;
            this.ContentPath = string.Empty;
        }

        public override string ToString()
        {
            return base.ToString();
        }

    }
}
