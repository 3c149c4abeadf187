/*
 * Tests the three-state check logic of CheckTreeModel. Setting a node pushes its value down to its
 * children, and each parent becomes true, false or null (mixed) from its children.
 */
using RENVEBEX.Model;
using Xunit;

namespace RENVEBEX.Tests
{
    public class CheckTreeModelTests
    {
        [Fact]
        public void CheckingCascadesDownAndChildrenDecideTheRoot()
        {
            CheckTreeModel root = new CheckTreeModel();
            for (int i = 0; i < 3; i++)
            {
                // Each child is linked both ways: it gets its Parent and is added to Children.
                root.Children.Add(new CheckTreeModel { Parent = root });
            }

            root.IsChecked = true;
            Assert.All(root.Children, child => Assert.True(child.IsChecked));
            Assert.True(root.IsChecked);

            // One child out of three unchecked makes root null, and the other two children keep
            // their value.
            root.Children[0].IsChecked = false;
            Assert.Null(root.IsChecked);
            Assert.True(root.Children[1].IsChecked);
            Assert.True(root.Children[2].IsChecked);

            // Only when all three children are false does root become false rather than null.
            root.Children[1].IsChecked = false;
            root.Children[2].IsChecked = false;
            Assert.False(root.IsChecked);
        }

        [Fact]
        public void APartialChildMakesItsAncestorsPartial()
        {
            CheckTreeModel root = new CheckTreeModel();
            CheckTreeModel middle = new CheckTreeModel { Parent = root };
            CheckTreeModel sibling = new CheckTreeModel { Parent = root };
            root.Children.Add(middle);
            root.Children.Add(sibling);
            for (int i = 0; i < 2; i++)
            {
                middle.Children.Add(new CheckTreeModel { Parent = middle });
            }
            root.IsChecked = true;

            // A mixed state passes up two levels, so middle and root both become null.
            middle.Children[0].IsChecked = false;
            Assert.Null(middle.IsChecked);
            Assert.Null(root.IsChecked);

            // Root stays null because middle is null, not false.
            sibling.IsChecked = false;
            Assert.Null(root.IsChecked);
        }
    }
}
