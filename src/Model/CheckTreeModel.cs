/*
 * Models one node of a tri-state checkbox tree that is bound to the UI through property change
 * notifications. Setting IsChecked to true or false pushes that value down through every
 * descendant. Afterwards the parent is recomputed from its siblings, which can climb all the way
 * to the root. The builder of the tree must keep Parent and Children consistent, because adding a
 * node to Children does not set its Parent. Name, Status, IsInitiallySelected and ControlIsEnabled
 * raise PropertyChanged only when their value actually changes.
 */
using System.Collections.ObjectModel;
using System.Linq;
using RENVEBEX.Base;

namespace RENVEBEX.Model
{
    /// <summary>
    ///     树状列表的数组集合
    /// </summary>
    public class CheckTreeModel : ModelBase
    {
        #region 字段

        private string _name = string.Empty;
        /// <summary>
        /// New nodes start unchecked rather than indeterminate.
        /// </summary>
        private bool? _isChecked = false;
        private bool isInitiallySelected = true;

        private bool controlIsEnabled = true;
        #endregion

        #region 构造函数

        /// <summary>
        ///  构造函数
        /// </summary>
        public CheckTreeModel()
        {
            // Children is never null on a new node, so the cascade and sibling queries can
            // enumerate it without a null check.
            Children = new ObservableCollection<CheckTreeModel>();
        }

        #endregion

        #region 属性

        /// <summary>
        /// 父节点
        /// </summary>
        public CheckTreeModel Parent { get; set; }

        /// <summary>
        /// 子节点集合
        /// </summary>
        public ObservableCollection<CheckTreeModel> Children { get; set; }

        /// <summary>
        /// 复选框状态事件的命令（当状态改变时发生）
        /// </summary>
        public RelayCommand CheckCommand { get; set; }

        /// <summary>
        ///  是否初始选中
        /// </summary>
        public bool IsInitiallySelected
        {
            get
            {
                return isInitiallySelected;
            }
            set
            {
                if (isInitiallySelected != value)
                {
                    isInitiallySelected = value;
                    this.OnPropertyChanged("IsInitiallySelected");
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

        /// <summary>
        /// 数组ID
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// NO
        /// </summary>
        public string NO { get; set; }

        /// <summary>
        /// 数组Tag
        /// </summary>
        public string Tag { get; set; }

        private string status = string.Empty;

        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                if (status != value)
                {
                    status = value;
                    this.OnPropertyChanged("Status");
                }
            }
        }

        public bool IsCreated { get; set; }
        /// <summary>
        /// 文件夹名称
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    this.OnPropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// 是否以子级列表内的元素作为选项
        /// </summary>       
        public bool SelectChilden { get; set; }

        /// <summary>
        /// 复选框是否选中
        /// </summary>
        public bool? IsChecked
        {
            get
            {
                return _isChecked;
            }
            set
            {
                if (IsChecked != value)
                {
                    // The field is updated before cascading. When a child recomputes its parent,
                    // it then sees this node's new value, and the recursion stops at an equal
                    // value instead of looping.
                    _isChecked = value;

                    // Only true or false cascades down. Setting null leaves the children as they
                    // are, but the parent is re-evaluated for every value.
                    if (_isChecked.HasValue)
                    {
                        SetChildrenChecked(_isChecked.Value);
                    }

                    VerifyParentCheckState();

                    // Raised after the whole cascade, so this node's notification follows those of
                    // its descendants.
                    this.OnPropertyChanged("IsChecked");
                }
            }
        }
        //设置Child Checked
        private void SetChildrenChecked(bool value)
        {
            // Each child's setter recomputes this node from a partly updated set of children. As a
            // result this node can turn null for a moment, and it returns to the cascaded value
            // once the last child matches.
            foreach (CheckTreeModel child in Children)
            {
                if (child.IsChecked != value)
                {
                    child.IsChecked = value;
                }
            }
        }


        /// <summary>
        /// Recomputes the parent from its siblings. All true gives true, all false gives false, and
        /// a mix of true and false, or any sibling that is null, gives null.
        /// </summary>
        private void VerifyParentCheckState()
        {
            if (Parent == null || Parent.Children.Count == 0)
            {
                return;
            }
            // A single indeterminate sibling is enough to make the parent indeterminate.
            if (Parent.Children.Any(p => !p.IsChecked.HasValue))
            {
                Parent.IsChecked = null;
                return;
            }

            // These queries are lazy, so each Count() call walks the siblings again.
            var checkedSiblings = Parent.Children.Where(p => p.IsChecked.HasValue && p.IsChecked.Value);
            var uncheckedSiblings = Parent.Children.Where(p => p.IsChecked.HasValue && p.IsChecked.Value == false);
            // For example, siblings true, true and false reach the else branch below and make the
            // parent null.
            if (checkedSiblings != null && checkedSiblings.Count() > 0)
            {
                if (uncheckedSiblings == null || uncheckedSiblings.Count() == 0)
                {
                    // Execution then falls through, but no sibling is unchecked, so the block
                    // below does nothing more.
                    Parent.IsChecked = true;
                }
                else
                {
                    Parent.IsChecked = null;
                    return;
                }
            }
            if (uncheckedSiblings != null && uncheckedSiblings.Count() > 0)
            {
                if (checkedSiblings == null || checkedSiblings.Count() == 0)
                {
                    Parent.IsChecked = false;
                }
                else
                {
                    Parent.IsChecked = null;
                }
            }
        }
        #endregion
    }
}
