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
    [Fact]
    public void TooltipsShowOnHoverTabsSwapTheirPanelsAndListItemsScrollTheirList()
    {
        Start();
        var menu = MenuScene.Build();
        Engine.Frame();

        // A tooltip opens half a second after the pointer enters its row, growing over seven frames.
        MenuScene.Send<IPointerEnterHandler>(menu.row, (h, d) => h.OnPointerEnter(d), MenuScene.Pointer());
        Engine.RunFor(0.4f);
        Assert.False(menu.tooltip.content.activeSelf);
        Engine.RunFor(0.15f);
        Assert.True(menu.tooltip.content.activeSelf);
        Engine.RunFor(0.15f);
        Assert.Equal(1f, menu.tooltip.content.transform.localScale.y);
        MenuScene.Send<IPointerExitHandler>(menu.row, (h, d) => h.OnPointerExit(d), MenuScene.Pointer());
        Engine.Frame();
        Assert.False(menu.tooltip.content.activeSelf);

        // Clicking the second tab selects it, deselects the first and swaps their panels.
        MenuScene.Send<IPointerClickHandler>(menu.tabs[1].gameObject, (h, d) => h.OnPointerClick(d), MenuScene.Pointer());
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
        var drag = MenuScene.Pointer();
        drag.delta = new Vector2(0f, 30f);
        MenuScene.Send<IBeginDragHandler>(item, (h, d) => h.OnBeginDrag(d), drag);
        MenuScene.Send<IDragHandler>(item, (h, d) => h.OnDrag(d), drag);
        MenuScene.Send<IEndDragHandler>(item, (h, d) => h.OnEndDrag(d), drag);
        Assert.Equal(start + 30f, menu.list.content.anchoredPosition.y, 3);
        var wheel = MenuScene.Pointer();
        wheel.scrollDelta = new Vector2(0f, -10f);
        MenuScene.Send<IScrollHandler>(item, (h, d) => h.OnScroll(d), wheel);
        Assert.Equal(start + 40f, menu.list.content.anchoredPosition.y, 3);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }
}

// A menu of the UI scene: two tabs with their panels, a settings row with its tooltip, and a
// scrolling list whose items forward drags and scrolls to it.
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

    public static PointerEventData Pointer() => new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };

    public static void Send<T>(GameObject target, Action<T, PointerEventData> call, PointerEventData data) where T : IEventSystemHandler
        => ExecuteEvents.Execute<T>(target, data, (h, d) => call(h, (PointerEventData)d));

    static GameObject Ui(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        foreach (Type t in components) go.AddComponent(t);
        if (parent != null) go.transform.SetParent(parent, false);
        return go;
    }

    static void Size(GameObject go, Vector2 size) => Set(go.GetComponent<RectTransform>(), "m_SizeDelta", size);

    public static Menu Build()
    {
        var menu = new Menu();
        GameObject root = Ui("Menu", null);
        root.SetActive(false);

        menu.row = SettingsScene.Row(root.transform, "Season");
        menu.tooltip = menu.row.GetComponentInChildren<Tooltip>(true);

        for (int i = 0; i < 2; i++)
        {
            GameObject panel = menu.panels[i] = Ui("Panel " + i, root.transform);
            panel.SetActive(i == 0);
            Button button = SettingsScene.Button(root.transform, "Tab " + i);
            TabButton tab = menu.tabs[i] = button.gameObject.AddComponent<TabButton>();
            tab.isSelected = i == 0;
            Set(tab, ("leftPanel", panel), ("rightPanel", Ui("Right " + i, panel.transform)));
            button.onClick.AddListener(tab.Clicked);
        }

        GameObject scroll = Ui("List", menu.panels[1].transform);
        Size(scroll, new Vector2(200f, 100f));
        GameObject content = Ui("Content", scroll.transform);
        Size(content, new Vector2(200f, 400f));
        for (int i = 0; i < 8; i++) SettingsScene.Button(content.transform, "Item " + i);
        content.AddComponent<ParentScroll>();
        menu.list = scroll.AddComponent<ScrollRect>();
        Set(menu.list, ("m_Content", content.GetComponent<RectTransform>()), ("m_Horizontal", false));

        root.SetActive(true);
        return menu;
    }
}
