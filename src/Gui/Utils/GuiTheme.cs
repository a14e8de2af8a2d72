/*
 * The dashboard's look: its fonts, its card style and its small button.
 */
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace IxviBex.Gui.Utils;

internal static class GuiTheme
{
    internal static readonly CairoFont Body = new() { UnscaledFontsize = 14 };
    internal static readonly CairoFont LabelStrong = new() { UnscaledFontsize = 14, Bold = true };
    internal static readonly CairoFont SubTitle = new() { UnscaledFontsize = 17, Bold = true };
}

/// The background of a card.
internal sealed record CardStyle(int Depth, float Brightness)
{
    /// A sunken panel, as a page section.
    internal static readonly CardStyle Section = new(2, 0.85f);
}

internal static class ScrollListElements
{
    /// A text button in the body font.
    internal static GuiElement SmallButton(ICoreClientAPI capi, string text, ActionConsumable onClick, ElementBounds bounds)
    {
        return new GuiElementTextButton(capi, text, GuiTheme.Body, onClick, bounds);
    }
}
