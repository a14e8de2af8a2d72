/*
 * One slider row of a settings page: label, slider, the value as the player reads it, and a button
 * back to the default. Moving the slider updates the shown value and calls the page's callback.
 */
using System.Globalization;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace IxviBex.Gui.Utils;

internal static class SliderRowWidget
{
    /// Width of a row's label, and height of a row.
    internal const double LabelWidth = 150;
    internal const double RowH = 30;
    private const double ValueW = 60;
    private const double ResetW = 70;

    /// Where rows start and how wide they are.
    internal readonly record struct Layout(double X, double Width);

    /// <summary>
    /// Adds the row at y and returns the y below it. The slider moves in whole numbers; the value is
    /// shown as value / scale in format.
    /// </summary>
    internal static double Add(ICoreClientAPI capi, GuiElementContainer c, double y, string label, int value, int min, int max,
        int step, int scale, string format, ActionConsumable<int> onChange, int resetValue)
    {
        Layout rows = PageLayout.Rows;
        double sliderW = rows.Width - LabelWidth - ValueW - ResetW;
        var shown = new GuiElementStaticText(capi, Show(value), EnumTextOrientation.Left,
            ElementBounds.Fixed(rows.X + LabelWidth + sliderW, y, ValueW, RowH), GuiTheme.Body);
        ActionConsumable<int> onSlide = val =>
        {
            shown.Text = Show(val);
            return onChange(val);
        };
        var slider = new GuiElementSlider(capi, onSlide, ElementBounds.Fixed(rows.X + LabelWidth, y, sliderW, RowH));
        slider.SetValues(value, min, max, step);

        c.Add(new GuiElementStaticText(capi, label, EnumTextOrientation.Left, ElementBounds.Fixed(rows.X, y, LabelWidth, RowH), GuiTheme.Body));
        c.Add(slider);
        c.Add(shown);
        c.Add(ScrollListElements.SmallButton(capi, "Default", () =>
        {
            slider.SetValues(resetValue, min, max, step);
            return onSlide(resetValue);
        }, ElementBounds.Fixed(rows.X + rows.Width - ResetW, y, ResetW, RowH)));
        return y + RowH;

        string Show(int v) => (v / (double)scale).ToString(format, CultureInfo.InvariantCulture);
    }
}
