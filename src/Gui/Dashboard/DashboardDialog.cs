/*
 * The IxviBex dashboard: a dialog with a tab for the Status page and one per settings page. The
 * chosen tab is built into a fresh container whenever the dialog opens, a tab is clicked or a page
 * asks for a refresh, so it always shows the current report and settings.
 */
using IxviBex.Gui.Utils;
using Vintagestory.API.Client;

namespace IxviBex.Gui.Dashboard;

/// The dialog the dashboard hotkey toggles.
internal sealed class DashboardDialog : GuiDialog
{
    private const double Width = 600;
    private const double Height = 700;
    private const double TabsH = 30;

    private readonly StatusPage _status;
    private readonly GuiInterface[] _pages;
    // 0 for the Status tab, 1 + the index for a settings page.
    private int _tab;

    public DashboardDialog(ICoreClientAPI capi, StatusPage status, GuiInterface[] pages) : base(capi)
    {
        _status = status;
        _pages = pages;
    }

    public override void OnGuiOpened()
    {
        Compose();
    }

    private void OnTabClicked(int tab)
    {
        _tab = tab;
        Compose();
    }

    /// Builds the tabs and the chosen tab's page.
    private void Compose()
    {
        var tabs = new GuiTab[_pages.Length + 1];
        for (int i = 0; i < tabs.Length; i++)
        {
            tabs[i] = new GuiTab { Name = i == 0 ? StatusPage.Title : _pages[i - 1].EffectName, DataInt = i, Active = i == _tab };
        }
        var container = new GuiElementContainer(capi, ElementBounds.Fixed(0, TabsH, Width, Height - TabsH));
        if (_tab == 0)
        {
            _status.BuildPage(container, Compose);
        }
        else
        {
            _pages[_tab - 1].BuildPage(container, Compose);
        }
        SingleComposer = capi.Gui.CreateCompo("ixvibex-dashboard", ElementBounds.Fixed(0, 0, Width, Height))
            .AddInteractiveElement(new GuiElementHorizontalTabs(capi, tabs, GuiTheme.Body, GuiTheme.LabelStrong,
                ElementBounds.Fixed(0, 0, Width, TabsH), OnTabClicked))
            .AddInteractiveElement(container);
    }
}
