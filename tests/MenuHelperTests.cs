using System;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static GameTest;

public class MenuHelperTests : GameTest
{
    // Screen points (pixels) of the menu's parts, as MenuScene.Build places them on a 1920x1080 screen.
    static readonly Vector2 Row = new Vector2(560f, 840f), SecondTab = new Vector2(1160f, 840f), ThirdItem = new Vector2(960f, 490f);

    [Fact]
    public void TooltipsShowOnHoverTabsSwapTheirPanelsAndListItemsScrollTheirList()
    {
        Start();
        var menu = MenuScene.Build();
        Engine.Frame();

        // A tooltip opens half a second after the mouse comes onto its row, growing over seven frames.
        Engine.MoveMouse(Row);
        Engine.RunFor(0.4f);
        Assert.False(menu.tooltip.content.activeSelf);
        Engine.RunFor(0.15f);
        Assert.True(menu.tooltip.content.activeSelf);
        Engine.RunFor(0.15f);
        Assert.Equal(1f, menu.tooltip.content.transform.localScale.y);
        Engine.MoveMouse(Vector2.zero);
        Engine.Frame();
        Assert.False(menu.tooltip.content.activeSelf);

        // Clicking the second tab selects it, deselects the first and swaps their panels.
        Engine.MoveMouse(SecondTab);
        Hold(0.05f, KeyCode.Mouse0);
        Assert.True(menu.tabs[1].isSelected);
        Assert.False(menu.tabs[0].isSelected);
        Assert.True(menu.panels[1].activeSelf);
        Assert.False(menu.panels[0].activeSelf);
        Assert.Equal(0.3f, menu.tabs[0].GetComponentInChildren<TextMeshProUGUI>().color.a, 3);
        Assert.Equal(1f, menu.tabs[1].GetComponentInChildren<TextMeshProUGUI>().color.a, 3);
        Engine.Frame();

        // Dragging a list item, or turning the wheel over it, moves the list's content.
        GameObject item = menu.list.content.GetChild(2).gameObject;
        Assert.Null(menu.list.content.GetComponent<ParentScroll>());
        Assert.NotNull(item.GetComponent<ParentScroll>());
        float start = menu.list.content.anchoredPosition.y;
        Engine.MoveMouse(ThirdItem);
        Engine.Frame();
        Engine.PressKeys(new[] { KeyCode.Mouse0 });
        Engine.Frame();
        Engine.MoveMouse(ThirdItem + new Vector2(0f, 30f));
        Engine.Frame();
        Engine.PressKeys(new KeyCode[0]);
        Engine.Frame();
        Assert.Equal(start + 30f, menu.list.content.anchoredPosition.y, 3);
        Engine.SetAxis("Mouse ScrollWheel", -1f);
        Engine.Frame();
        Engine.SetAxis("Mouse ScrollWheel", 0f);
        Assert.Equal(start + 40f, menu.list.content.anchoredPosition.y, 3);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }
}

// A menu of the UI scene on a screen-space canvas, with the event system and the mouse's input
// module: two tabs with their panels, a settings row with its tooltip, and a scrolling list whose
// items forward drags and scrolls to it.
static class MenuScene
{
    public class Menu
    {
        public GameObject row;
        public Tooltip tooltip;
        public TabButton[] tabs = new TabButton[2];
        public GameObject[] panels = new GameObject[2];
        public ScrollRect list;
    }

    static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        foreach (Type t in components) go.AddComponent(t);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static void Size(GameObject go, Vector2 size) => Set(go.GetComponent<RectTransform>(), "m_SizeDelta", size);
    static void Place(Component part, float x, float y) => part.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);

    public static Menu Build()
    {
        new GameObject("EventSystem", typeof(EventSystem), typeof(StandaloneInputModule));
        var menu = new Menu();
        GameObject root = Ui("Menu", null);
        root.SetActive(false);
        root.AddComponent<Canvas>();

        menu.row = SettingsScene.Row(root.transform, "Season");
        Place(menu.row.transform, -400f, 300f);
        menu.tooltip = menu.row.GetComponentInChildren<Tooltip>(true);

        for (int i = 0; i < 2; i++)
        {
            GameObject panel = menu.panels[i] = Ui("Panel " + i, root.transform);
            panel.SetActive(i == 0);
            Button button = SettingsScene.Button(root.transform, "Tab " + i);
            Place(button, 200f * i, 300f);
            TabButton tab = menu.tabs[i] = button.gameObject.AddComponent<TabButton>();
            tab.isSelected = i == 0;
            Set(tab, ("leftPanel", panel), ("rightPanel", Ui("Right " + i, panel.transform)));
            button.onClick.AddListener(tab.Clicked);
        }

        GameObject scroll = Ui("List", menu.panels[1].transform);
        Size(scroll, new Vector2(200f, 100f));
        Place(scroll.transform, 0f, -200f);
        GameObject content = Ui("Content", scroll.transform);
        Size(content, new Vector2(200f, 400f));
        for (int i = 0; i < 8; i++) SettingsScene.Button(content.transform, "Item " + i);
        Place(content.transform.GetChild(2), 0f, 150f);
        content.AddComponent<ParentScroll>();
        menu.list = scroll.AddComponent<ScrollRect>();
        Set(menu.list, ("m_Content", content.GetComponent<RectTransform>()), ("m_Horizontal", false));

        root.SetActive(true);
        return menu;
    }
}
