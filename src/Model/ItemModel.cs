using System.Collections.ObjectModel;
using RENVEBEX.Base;

namespace RENVEBEX.Model
{
    /// <summary>
    /// One panel of the main window: the disc tree and the disc sets of one content.
    /// </summary>
    public class ItemModel : ModelBase
    {
        #region 字段

        private string selectComboxValue = string.Empty;
        private bool controlIsEnabled = true;

        #endregion

        #region 构造函数

        public ItemModel()
        {
            this.ID = string.Empty;
            this.TreeViewItems = new ObservableCollection<CheckTreeModel>();
            this.DiscSetItems = new ObservableCollection<DiscSetItemModel>();
        }

        #endregion

        #region 属性

        /// <summary>
        /// Content ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The content's root node, whose children are the discs of the selected disc set
        /// </summary>
        public ObservableCollection<CheckTreeModel> TreeViewItems { get; set; }

        /// <summary>
        /// The disc sets offered in the combo box
        /// </summary>
        public ObservableCollection<DiscSetItemModel> DiscSetItems { get; set; }

        /// <summary>
        /// ID of the selected disc set
        /// </summary>
        public string SelectComboxValue
        {
            get
            {
                return selectComboxValue;
            }
            set
            {
                if (selectComboxValue != value)
                {
                    selectComboxValue = value;
                    this.OnPropertyChanged("SelectComboxValue");
                }
            }
        }

        public bool ControlIsEnabled
        {
            get
            {
                return controlIsEnabled;
            }
            set
            {
                if (controlIsEnabled != value)
                {
                    controlIsEnabled = value;
                    this.OnPropertyChanged("ControlIsEnabled");
                }
            }
        }

        #endregion
    }
}
