using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

namespace ZenbeZo.Desktop.Infrastructure;

// Neither control nor content, and without children, so the automation
// tree skips the element entirely.
internal sealed class HiddenPeer(FrameworkElement owner) : FrameworkElementAutomationPeer(owner)
{
    protected override bool IsControlElementCore() => false;
    protected override bool IsContentElementCore() => false;
    protected override string GetClassNameCore() => "Decoration";

    /// <summary>
    /// Returning no children also hides any text or images inside the element.
    /// </summary>
    protected override List<AutomationPeer> GetChildrenCore() => [];
}

public class DecorativeText : TextBlock
{
    protected override AutomationPeer OnCreateAutomationPeer() => new HiddenPeer(this);
}

// Symbol-font glyphs carry no text a screen reader can use.
public sealed class Glyph : DecorativeText;

public sealed class DecorativeImage : Image
{
    protected override AutomationPeer OnCreateAutomationPeer() => new HiddenPeer(this);
}

public sealed class DecorativeGrid : Grid
{
    protected override AutomationPeer OnCreateAutomationPeer() => new HiddenPeer(this);
}
