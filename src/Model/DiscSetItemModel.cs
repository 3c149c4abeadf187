/*
 * Describes one disc set, with its title, description and the discs that belong to it. The
 * constructor starts with an empty disc list and sets all its strings, including the inherited
 * ones, to empty.
 */
using System.Collections.Generic;
using RENVEBEX.Base;
namespace RENVEBEX.Model
{
    public class DiscSetItemModel : BaseItemModel
    {
        public string DiscSetTitle { get; set; }
        public string Discription { get; set; }
        public List<DiscItemModel> DiscItemList { get; set; }
        public DiscSetItemModel()
        {
            DiscItemList = new List<DiscItemModel>();
            this.Discription = string.Empty;
            this.DiscSetTitle = string.Empty;
            this.ID = string.Empty;
            this.ParentID = string.Empty;
        }
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
