using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ZenbeZo.Desktop.Infrastructure;

// Border, TextBlock, Image and Grid exist chiefly as decoration in these
// views; left alone each appears in the automation tree as a control
// with nothing to say.
public class DecorativeBorder : Border
{
    protected override AutomationPeer OnCreateAutomationPeer() => new DecorativePeer(this);

    private sealed class DecorativePeer(FrameworkElement owner) : FrameworkElementAutomationPeer(owner)
    {
        /// <summary>
        /// Hidden as both control and content, the border drops out of the automation views most
        /// readers use, though its children still appear.
        /// </summary>
        protected override bool IsControlElementCore() => false;
        protected override bool IsContentElementCore() => false;
        protected override string GetClassNameCore() => "Decoration";
    }
}

public sealed class ActionTemplateSelector : DataTemplateSelector
{
    public DataTemplate? Normal { get; set; }
    public DataTemplate? Primary { get; set; }
    public DataTemplate? Menu { get; set; }

    /// <summary>
    /// An action with choices gets the menu template even when it is also primary; anything that is
    /// not a ModuleAction gets Normal.
    /// </summary>
    public override DataTemplate? SelectTemplate(object item, DependencyObject container) =>
        item is ViewModels.ModuleAction a ? a.HasChoices ? Menu : a.Primary ? Primary : Normal : Normal;
}
