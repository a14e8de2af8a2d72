/*
 * The base of the dashboard's settings pages. BuildPage lays out one card: the page's title,
 * description and Enabled switch, then the page's own rows, then the Reset and Save buttons. Reset
 * restores the page's defaults and rebuilds the page, Save stores the settings. Row, Toggle and Note
 * place a labeled slider, a labeled switch or a line of text and return the y below it.
 */
using System;
using IxviBex.Core;
using IxviBex.Gui.Utils;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace IxviBex.Gui;

/// <summary>
/// A settings page. Subclasses edit _cfg and call _onChanged after every change, so it applies live.
/// </summary>
public abstract class GuiInterface
{
    // Size of the Reset and Save buttons.
    private const double ButtonW = 120;
    private const double ButtonH = 28;

    private readonly ICoreClientAPI _capi;
    private readonly Action _onSave;

    /// The settings the page edits.
    protected readonly ConfigLoader _cfg;

    /// Applies a change at once.
    protected readonly Action<ConfigLoader> _onChanged;

    protected GuiInterface(ICoreClientAPI capi, ConfigLoader config, Action<ConfigLoader> onChanged, Action onSave)
    {
        _capi = capi;
        _cfg = config;
        _onChanged = onChanged;
        _onSave = onSave;
    }

    /// <summary>The page's title and its tab's name.</summary>
    public abstract string EffectName { get; }
    public abstract string Description { get; }
    /// <summary>The feature's switch at the top of the page.</summary>
    public abstract bool Enabled { get; set; }

    protected abstract void ResetToDefaults();

    /// <summary>Places the page's own controls from y down, leaving y below them.</summary>
    protected abstract void BuildRows(GuiElementContainer c, ref double y);

    /// <summary>Builds the page into the container; refresh rebuilds it.</summary>
    public void BuildPage(GuiElementContainer c, Action refresh)
    {
        PageLayout page = new PageLayout(_capi, c);
        double y = page.Title(page.OpenCard(0, CardStyle.Section), EffectName);
        y = page.Text(y, Description, GuiTheme.Body);
        y = Toggle(c, y, "Enabled", Enabled, on => Enabled = on);
        BuildRows(c, ref y);
        y = page.Place(y, ButtonH, top =>
        {
            c.Add(ScrollListElements.SmallButton(_capi, "Reset", () =>
            {
                ResetToDefaults();
                refresh();  // Show the defaults
                return true;
            }, ElementBounds.Fixed(PageLayout.Rows.X, top, ButtonW, ButtonH)));
            c.Add(ScrollListElements.SmallButton(_capi, "Save", () =>
            {
                _onSave();
                return true;
            }, ElementBounds.Fixed(PageLayout.Rows.X + ButtonW + 8, top, ButtonW, ButtonH)));
        }, 8);
        page.CloseCard(y);
    }

    /// <summary>
    /// A slider row: label, slider, the value shown as value / scale in format, and a button that
    /// sets resetValue.
    /// </summary>
    protected double Row(GuiElementContainer c, double y, string label, int value, int min, int max, int step,
        int scale, string format, ActionConsumable<int> onChange, int resetValue)
    {
        return SliderRowWidget.Add(_capi, c, y, label, value, min, max, step, scale, format, onChange, resetValue);
    }

    /// <summary>A switch row: label and switch.</summary>
    protected double Toggle(GuiElementContainer c, double y, string label, bool on, Action<bool> onToggle)
    {
        SliderRowWidget.Layout rows = PageLayout.Rows;
        c.Add(new GuiElementStaticText(_capi, label, EnumTextOrientation.Left,
            ElementBounds.Fixed(rows.X, y, SliderRowWidget.LabelWidth, SliderRowWidget.RowH), GuiTheme.Body));
        var toggle = new GuiElementSwitch(_capi, onToggle,
            ElementBounds.Fixed(rows.X + SliderRowWidget.LabelWidth, y, SliderRowWidget.RowH, SliderRowWidget.RowH));
        toggle.SetValue(on);
        c.Add(toggle);
        return y + SliderRowWidget.RowH;
    }

    /// <summary>A line of text, wrapped to the row width.</summary>
    protected double Note(GuiElementContainer c, double y, string text)
    {
        return new PageLayout(_capi, c).Text(y, text, GuiTheme.Body);
    }
}
