/*
 * Builds the dashboard's status tab. It asks ConflictReport for the recorded problems and lays
 * them out in one card through PageLayout. With no problems it shows an all-clear message;
 * otherwise it shows a headline, instructions and one banded box per problem. Both variants place
 * a copy button. Pressing it copies ConflictReport.LogText() to the clipboard, stores the outcome
 * in _copyResult and calls the refresh callback, so the rebuilt page shows the outcome once on the
 * button.
 */
using System;
using System.Collections.Generic;
using IxviBex.Core;
using IxviBex.Gui.Utils;
using Vintagestory.API.Client;
using Vintagestory.API.Common;

namespace IxviBex.Gui.Dashboard;

/// <summary>
/// The Status dashboard page. Reports anything that might keep IxviBex from working properly,
/// most importantly other mods that conflict with it.
/// The findings come from <see cref="ConflictReport"/>.
/// Shows an "All good" card when nothing is wrong at all.
/// </summary>
internal sealed class StatusPage
{
    /// <summary>
    /// Client API, used to create every text element and button and to reach the clipboard in
    /// TryCopyLog.
    /// </summary>
    private ICoreClientAPI _capi;

    /// <summary>The tab's title in the screen's navigation bar.</summary>
    public const string Title = "Status";

    /// <summary>
    /// Used both as the button's default label and inside the instruction text, so the text always
    /// names the button as it is drawn.
    /// </summary>
    private const string CopyLabel = "Copy to Clipboard";

    // Spacing and box heights of an entry in the list of problems.
    private const double ItemPadY = 4;
    private const double ItemGap = 4;
    private const double LineGap = 2;

    // Width and height of the copy button.
    private const double ButtonW = 170;
    private const double ButtonH = 28;

    // Outcome of the last copy press, drawn on the button instead of a pop-up alert.
    private string _copyResult;

    /// <param name="capi">The client API.</param>
    public StatusPage(ICoreClientAPI capi)
    {
        _capi = capi;
    }

    /// <summary>
    /// Draws the recorded problems as a bordered card with a title and a description per problem.
    /// Only finished layout values get used afterwards, the element references aren't needed.
    /// </summary>
    /// <param name="c">Container that collects the elements.</param>
    /// <param name="refresh">Rebuilds the screen after the copy button got pressed.</param>
    public void BuildPage(GuiElementContainer c, Action refresh)
    {
        PageLayout page = new PageLayout(_capi, c);

        // The problem count picks the layout: zero gives the all-clear card, anything else the
        // list, and it also picks singular or plural wording.
        List<StatusEntry> items = ConflictReport.Problems();
        if (items.Count == 0)
        {
            // Each page call takes the current y and returns the y below what it placed, so the
            // card grows downward and CloseCard gets the final y to size it.
            double bottom = page.Title(page.OpenCard(0, CardStyle.Section), "All good");
            bottom = page.Text(bottom, "IxviBex is working as it should and found no conflicts with other mods.", GuiTheme.Body);
            bottom = CopyButton(page, bottom, refresh);
            page.CloseCard(bottom);
            return;
        }

        SliderRowWidget.Layout rows = PageLayout.Rows;
        // Every problem title is a single LabelStrong line, so its height is the same for all
        // entries and is measured once outside the loop.
        double titleH = PageLayout.LineHeight(GuiTheme.LabelStrong);

        double y = page.Title(page.OpenCard(0, CardStyle.Section), items.Count == 1 ? "1 problem found" : $"{items.Count} problems found");
        y = page.Text(
            y,
            $"Please post the following {(items.Count == 1 ? "error" : "errors")} on the IxviBex mod page " +
                $"and attach this log file. The {CopyLabel} button below copies the log, so you can paste it right into your post.",
            GuiTheme.Body);
        y = page.Text(y, ConflictReport.LogPath, GuiTheme.SubTitle);
        y = CopyButton(page, y, refresh);

        // One light band behind every second problem.
        page.RestartBands();

        foreach (StatusEntry entry in items)
        {
            // Measured at the same width the detail element gets below, so the box height matches
            // the wrapped text.
            double textH = PageLayout.MeasureTextHeight(entry.Detail, GuiTheme.Body, rows.Width);
            // Example: a title 20 high and a detail wrapping to 36 give a box of 4 + 20 + 2 + 36 +
            // 4 = 66.
            double boxH = ItemPadY + titleH + LineGap + textH + ItemPadY;

            // The callback receives the box's top y and draws the title and detail inside the box;
            // the y after the item becomes the start of the next one.
            y = page.ListItem(y, boxH, top =>
            {
                double py = top + ItemPadY;
                c.Add(new GuiElementStaticText(_capi, entry.Title, EnumTextOrientation.Left,
                        ElementBounds.Fixed(rows.X, py, rows.Width, titleH), GuiTheme.LabelStrong));
                c.Add(new GuiElementStaticText(_capi, entry.Detail, EnumTextOrientation.Left,
                        ElementBounds.Fixed(rows.X, py + titleH + LineGap, rows.Width, textH), GuiTheme.Body));
            }, ItemGap);
        }

        page.CloseCard(y);
    }

    /// <summary>
    /// The "Copy to Clipboard" button under the problem headline. Press feedback is swapped in by
    /// the refresh instead of letting the screen's auto alert draw a pop-up on top of the page.
    /// </summary>
    private double CopyButton(PageLayout page, double y, Action refresh)
    {
        // A pending outcome wins over the default label; it is cleared right away, so only the
        // rebuild triggered by the press shows it.
        string label = _copyResult ?? CopyLabel;
        // Hand the feedback over to the button, a later refresh falls back to the default label.
        _copyResult = null;

        return page.Place(y, ButtonH, top =>
        {
            page.Container.Add(ScrollListElements.SmallButton(_capi, label,
                new ActionConsumable(() =>
                {
                    // Setting _copyResult before refresh is what lets the rebuilt page's
                    // CopyButton pick up the outcome.
                    _copyResult = TryCopyLog() ? "Copied!" : "Copy failed";
                    refresh();  // Show the outcome instead of the default label
                    return true;
                }),
                ElementBounds.Fixed(PageLayout.Rows.X, top, ButtonW, ButtonH)));
        }, 8);
    }

    /// <summary>Copies the plain-text error log to the clipboard, false when the platform blocks it.</summary>
    private bool TryCopyLog()
    {
        // Any exception while building the log or setting the clipboard becomes false, which the
        // button shows as "Copy failed".
        try
        {
            _capi.Input.ClipboardText = ConflictReport.LogText();
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
