/*
 * Lays a dashboard page out from top to bottom inside a container: cards with a title and text,
 * placed elements, and list items with a light band behind every second one. Each call takes the y
 * to start at and returns the y below what it placed, so a page is built by threading y through.
 */
using System;
using Vintagestory.API.Client;

namespace IxviBex.Gui.Utils;

/// Places the elements of one page.
internal sealed class PageLayout
{
    // Width of a card, the padding inside it, and the gap below a block of text.
    private const double CardWidth = 560;
    private const double CardPad = 12;
    private const double TextGap = 6;

    /// Where rows, texts and buttons sit inside a card.
    internal static readonly SliderRowWidget.Layout Rows = new(2 * CardPad, CardWidth - 4 * CardPad);

    private readonly ICoreClientAPI _capi;
    private double _cardTop;
    private CardStyle _cardStyle;
    // Index of the card's first element, where its background goes so it is drawn behind them.
    private int _cardFirst;
    private int _band;

    internal PageLayout(ICoreClientAPI capi, GuiElementContainer container)
    {
        _capi = capi;
        Container = container;
    }

    internal GuiElementContainer Container { get; }

    internal static double LineHeight(CairoFont font)
    {
        return Math.Ceiling(font.UnscaledFontsize * 1.4);
    }

    /// Height of the text wrapped at spaces to the width.
    internal static double MeasureTextHeight(string text, CairoFont font, double width)
    {
        int lines = 1;
        double line = 0;
        double space = font.GetTextWidth(" ");
        foreach (string word in text.Split(' '))
        {
            double w = font.GetTextWidth(word);
            if (line > 0 && line + space + w > width)
            {
                lines++;
                line = w;
            }
            else
            {
                line += (line > 0 ? space : 0) + w;
            }
        }
        return lines * LineHeight(font);
    }

    /// Starts a card at y; returns the y its content starts at.
    internal double OpenCard(double y, CardStyle style)
    {
        _cardTop = y;
        _cardStyle = style;
        _cardFirst = Container.Elements.Count;
        return y + CardPad;
    }

    /// Ends the card below y, putting its background behind its content.
    internal void CloseCard(double y)
    {
        Container.Elements.Insert(_cardFirst, new GuiElementInset(_capi,
            ElementBounds.Fixed(CardPad, _cardTop, CardWidth - 2 * CardPad, y + CardPad - _cardTop), _cardStyle.Depth, _cardStyle.Brightness));
    }

    internal double Title(double y, string text)
    {
        return Text(y, text, GuiTheme.SubTitle);
    }

    /// Text wrapped to the row width.
    internal double Text(double y, string text, CairoFont font)
    {
        double height = MeasureTextHeight(text, font, Rows.Width);
        Container.Add(new GuiElementStaticText(_capi, text, EnumTextOrientation.Left,
            ElementBounds.Fixed(Rows.X, y, Rows.Width, height), font));
        return y + height + TextGap;
    }

    /// Lets place add elements of the given height at y; returns the y below them and the gap.
    internal double Place(double y, double height, Action<double> place, double gap)
    {
        place(y);
        return y + height + gap;
    }

    /// The next list item is the first of a new band sequence.
    internal void RestartBands()
    {
        _band = 0;
    }

    /// Like Place, with a light band behind every second item.
    internal double ListItem(double y, double height, Action<double> draw, double gap)
    {
        if (_band++ % 2 == 1)
        {
            Container.Add(new GuiElementInset(_capi, ElementBounds.Fixed(Rows.X, y, Rows.Width, height), 0, 1.1f));
        }
        return Place(y, height, draw, gap);
    }
}
