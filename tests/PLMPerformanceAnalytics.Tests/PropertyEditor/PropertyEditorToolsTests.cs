using System.ComponentModel;
using VALSALOR.Tools;
using VALSALOR.Tools.OrderedPropertyGrid;

namespace PLMPerformanceAnalytics.Tests.PropertyEditor;

/// <summary>
/// The non-UI helpers the property editor (002) relies on: the property order and the duplicate's deep copy.
/// </summary>
public class PropertyEditorToolsTests
{
    private class Ordered
    {
        [PropertyOrder(2)] public string Name { get; set; } = "";
        [PropertyOrder(1)] public int Id { get; set; }
        public string Comment { get; set; } = "";
        [PropertyOrder(1)] public int Age { get; set; }
    }

    [Fact]
    public void PropertySorter_orders_by_PropertyOrder_then_name_with_unattributed_first()
    {
        var names = new PropertySorter().GetProperties(new Ordered())!.OfType<PropertyDescriptor>().Select(x => x.Name);

        Assert.Equal(["Comment", "Age", "Id", "Name"], names);
    }

    private class Node : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        public string Name = "";
        public List<Node> Children = new();
        public Node? Parent;
        public int[] Values = [];
        public void Raise() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Name));
    }

    [Fact]
    public void CloneObject_copies_the_whole_graph_keeps_cycles_and_drops_subscribers()
    {
        var root = new Node { Name = "root", Values = [1, 2] };
        var child = new Node { Name = "child", Parent = root };
        root.Children.Add(child);
        var raised = 0;
        root.PropertyChanged += (_, _) => raised++;

        var clone = (Node)JF_Tools.CloneObject(root)!;
        clone.Children[0].Name = "changed";
        clone.Values[0] = 9;
        clone.Raise();

        Assert.NotSame(root.Children, clone.Children);
        Assert.Equal("child", child.Name);
        Assert.Equal(1, root.Values[0]);
        Assert.Same(clone, clone.Children[0].Parent);
        Assert.Equal(0, raised);
        Assert.Null(JF_Tools.CloneObject(null));
    }
}
