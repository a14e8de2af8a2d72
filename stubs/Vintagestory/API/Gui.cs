/*
 * Stand-in for the game's API (Vintagestory.API.Client GUI): dialogs and the elements IxviBex places.
 * Nothing is drawn; each element keeps its text, value and callbacks, so the host can list the
 * elements of the open dialogs and press, slide or flip them as a player would.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vintagestory.API.Common;

namespace Vintagestory.API.Client;

public class GuiAPI
{
    /// The dialogs open right now, in the order they were opened.
    public List<GuiDialog> OpenedGuis { get; } = [];

    public GuiComposer CreateCompo(string dialogName, ElementBounds bounds)
    {
        return new GuiComposer();
    }
}

/// The elements of one dialog.
public class GuiComposer
{
    public List<GuiElement> Elements { get; } = [];

    public GuiComposer AddInteractiveElement(GuiElement element)
    {
        Elements.Add(element);
        return this;
    }
}

public abstract class GuiDialog
{
    protected readonly ICoreClientAPI capi;

    protected GuiDialog(ICoreClientAPI capi)
    {
        this.capi = capi;
    }

    public GuiComposer SingleComposer { get; set; }

    public bool IsOpened()
    {
        return capi.Gui.OpenedGuis.Contains(this);
    }

    /// Opens the dialog and calls OnGuiOpened; false when it was open already.
    public bool TryOpen()
    {
        if (IsOpened())
        {
            return false;
        }
        capi.Gui.OpenedGuis.Add(this);
        OnGuiOpened();
        return true;
    }

    public bool TryClose()
    {
        return capi.Gui.OpenedGuis.Remove(this);
    }

    public abstract void OnGuiOpened();
}

/// A font; the stand-in measures an average glyph as half the font size wide.
public class CairoFont
{
    public double UnscaledFontsize { get; set; } = 14;
    public bool Bold { get; set; }

    public double GetTextWidth(string text)
    {
        return text.Length * UnscaledFontsize * (Bold ? 0.55 : 0.5);
    }
}

public class ElementBounds
{
    public double fixedX;
    public double fixedY;
    public double fixedWidth;
    public double fixedHeight;

    public static ElementBounds Fixed(double x, double y, double width, double height)
    {
        return new ElementBounds { fixedX = x, fixedY = y, fixedWidth = width, fixedHeight = height };
    }
}

public enum EnumTextOrientation { Left }

public abstract class GuiElement
{
    protected GuiElement(ElementBounds bounds)
    {
        Bounds = bounds;
    }

    public ElementBounds Bounds { get; }
}

public class GuiElementStaticText : GuiElement
{
    public GuiElementStaticText(ICoreClientAPI capi, string text, EnumTextOrientation orientation, ElementBounds bounds, CairoFont font) : base(bounds)
    {
        Text = text;
    }

    public string Text { get; set; }

    public override string ToString() => $"text \"{Text}\"";
}

public class GuiElementTextButton : GuiElement
{
    private readonly ActionConsumable onClick;

    public GuiElementTextButton(ICoreClientAPI capi, string text, CairoFont font, ActionConsumable onClick, ElementBounds bounds) : base(bounds)
    {
        Text = text;
        this.onClick = onClick;
    }

    public string Text { get; }

    public bool Click() => onClick();

    public override string ToString() => $"button \"{Text}\"";
}

public class GuiElementSlider : GuiElement
{
    private readonly ActionConsumable<int> onNewSliderValue;
    private int value, min, max, step;

    public GuiElementSlider(ICoreClientAPI capi, ActionConsumable<int> onNewSliderValue, ElementBounds bounds) : base(bounds)
    {
        this.onNewSliderValue = onNewSliderValue;
    }

    public void SetValues(int currentValue, int minValue, int maxValue, int step)
    {
        (value, min, max, this.step) = (currentValue, minValue, maxValue, step);
    }

    public int GetValue() => value;

    /// Moves the handle as a player would: held inside the range, on a step, then reported.
    public bool SlideTo(int target)
    {
        value = Math.Clamp(min + (int)Math.Round((target - min) / (double)step) * step, min, max);
        return onNewSliderValue(value);
    }

    public override string ToString() => $"slider {value} ({min}..{max})";
}

public class GuiElementSwitch : GuiElement
{
    private readonly Action<bool> onToggle;

    public GuiElementSwitch(ICoreClientAPI capi, Action<bool> onToggle, ElementBounds bounds) : base(bounds)
    {
        this.onToggle = onToggle;
    }

    public bool On { get; private set; }

    public void SetValue(bool on) => On = on;

    /// Flips the switch as a player would and reports the new state.
    public void Toggle()
    {
        On = !On;
        onToggle(On);
    }

    public override string ToString() => "switch " + (On ? "on" : "off");
}

/// A sunken or raised panel drawn behind other elements.
public class GuiElementInset : GuiElement
{
    public GuiElementInset(ICoreClientAPI capi, ElementBounds bounds, int depth, float brightness) : base(bounds)
    {
        Depth = depth;
        Brightness = brightness;
    }

    public int Depth { get; }
    public float Brightness { get; }

    public override string ToString() => $"inset depth {Depth}, brightness {Brightness:0.##}";
}

/// A scrollable area holding other elements.
public class GuiElementContainer : GuiElement
{
    public GuiElementContainer(ICoreClientAPI capi, ElementBounds bounds) : base(bounds)
    {
    }

    public List<GuiElement> Elements { get; } = [];

    public void Add(GuiElement element)
    {
        Elements.Add(element);
    }
}

public class GuiTab
{
    public string Name;
    public int DataInt;
    public bool Active;
}

public class GuiElementHorizontalTabs : GuiElement
{
    private readonly GuiTab[] tabs;
    private readonly Action<int> onTabClicked;

    public GuiElementHorizontalTabs(ICoreClientAPI capi, GuiTab[] tabs, CairoFont font, CairoFont selectedFont, ElementBounds bounds, Action<int> onTabClicked) : base(bounds)
    {
        this.tabs = tabs;
        this.onTabClicked = onTabClicked;
    }

    /// Clicks the tab at this index.
    public void Select(int index) => onTabClicked(tabs[index].DataInt);

    public override string ToString() => "tabs " + string.Join(", ", tabs.Select(t => t.Active ? "[" + t.Name + "]" : t.Name));
}
