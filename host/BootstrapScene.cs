using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The game's first scene, "bootstrap", as Unity would load it: its root objects carrying the game's real scripts.
/// Screens, dialogs and art that prefabs would hold are blank placeholders carrying the one script the code
/// expects of them. From here on the game's own code boots itself.
/// </summary>
public static class BootstrapScene
{
    public const string Name = "bootstrap";

    public static void Register()
    {
        Engine.RegisterScene(Name, Build);
    }

    public static void Build()
    {
        new GameObject("_bootLoader").AddComponent<BootstrapLoader>();
        Engine.Placeholder(typeof(GameFlowBehaviour));
        Engine.Placeholder(typeof(ServiceCallScriptAttacher));
        Engine.Placeholder(typeof(SimpleContractInstanceHandler));
        Engine.Placeholder(typeof(MissionUIHandler));

        var guiControllers = Engine.Placeholder(typeof(GUIControllers)).GetComponent<GUIControllers>();
        guiControllers.controllerPrefabList = typeof(GUIController).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(GUIController)) && !t.IsAbstract)
            .Select(t => Engine.Placeholder(t, null, true)).ToList();
        foreach (var group in guiControllers.controllerPrefabList.SelectMany(p => p.GetComponentsInChildren<MenuOptionsGroup>(true)))
        {
            group.menuOptionPrefab = Prefab(typeof(UIBasicButton));
        }
        foreach (var list in guiControllers.controllerPrefabList.SelectMany(p => p.GetComponentsInChildren<UI_PlayerList>(true)))
        {
            list.gameObject.AddComponent<UIDraggablePanel>();
            list.playerListItemPrefab = Prefab(typeof(UI_PlayerListItem));
        }
        var matchmaking = guiControllers.controllerPrefabList.Select(p => p.GetComponent<MatchmakingMenuController>()).First(c => c != null);
        matchmaking.startMenuPage = matchmaking.mainPage = Page(matchmaking, typeof(MatchmakingMenu_Main));
        matchmaking.hitListPage = Page(matchmaking, typeof(MatchmakingMenu_HitList));
        matchmaking.historyPage = Page(matchmaking, typeof(MatchmakingMenu_History));
        foreach (var tab in new[] { matchmaking.matchesTab, matchmaking.hitlistTab, matchmaking.historyTab })
        {
            tab.gameObject.AddComponent<UIImageButton>().target = tab.gameObject.AddComponent<UISprite>();
        }
        var staging = guiControllers.controllerPrefabList.Select(p => p.GetComponent<StagingController2>()).First(c => c != null);
        staging.selectSoldiersController.gameObject.AddComponent<BoxCollider>();
        staging.spyButtons = new[] { "Rover", "Drone", "Satellite" }.Select(spy => new StagingController2.SpyButtonData
        {
            button = Prefab(typeof(UIBasicButton)), buyMeIcon = Child(staging.transform, spy + "BuyMe"), label = Child(staging.transform, spy + "Count").AddComponent<UILabel>()
        }).ToArray();
        var gearSlots = (System.Collections.Generic.List<UIEquipmentEquippedSlot>)Field(Field(Field(staging, "equipController"), "equippedManager"), "itemEquipSlots");
        for (int i = 0; i < 3; i++)
        {
            gearSlots.Add(Prefab(typeof(UIEquipmentEquippedSlot)).GetComponent<UIEquipmentEquippedSlot>());
        }
        var hud = guiControllers.controllerPrefabList.Select(p => p.GetComponent<ResourceHUDController>()).First(c => c != null);
        foreach (var slider in new[] { hud.oilSlider, hud.scrapSlider, hud.energySlider })
        {
            Child(slider.transform, "Preview").AddComponent<UIFilledSprite>();
        }

        var apocGUI = Engine.Placeholder(typeof(ApocGUI)).GetComponent<ApocGUI>();
        apocGUI.userInputDialogPrefab = Prefab(typeof(DialogBox));
        apocGUI.errorDialogPrefab = Prefab(typeof(DialogBox));
        apocGUI.dialogBoxPrefab = Prefab(typeof(DialogBox));
        apocGUI.lootPreviewPrefab = Prefab(typeof(UI_LootPreviewPopup));
        apocGUI.hintPopupPrefabLeft = Prefab(typeof(UI_HintPopup));
        apocGUI.hintPopupPrefabRight = Prefab(typeof(UI_HintPopup));
        apocGUI.largeShoutOutPrefab = Prefab(typeof(UI_LargeShoutOut));
        apocGUI.smallShoutOutPrefab = Prefab(typeof(UI_SmallShoutOut));
        apocGUI.systemMessagePrefab = Prefab(typeof(UI_SystemMessageDisplay));

        var input = Engine.Placeholder(typeof(InputManager));
        input.AddComponent<FingerGestures>();

        var camera = Engine.Placeholder(typeof(BlurAndPause), "Main Camera");
        camera.GetComponent<BlurAndPause>().enabled = false;
        camera.AddComponent<Camera>();
        camera.AddComponent<CameraControl>();
        Engine.Placeholder(typeof(Camera), "GUICamera").AddComponent<UICamera>();
        var gridSpace = Engine.Placeholder(typeof(GridSpace)).GetComponent<GridSpace>();
        gridSpace.clickTargetPrefab = Prefab(typeof(GroundClickTarget));
        gridSpace.clickTargetPrefab.AddComponent<ItemInstance>();
        ((BoxCollider)gridSpace.collider).size = new Vector3(300f, 1f, 300f);
        gridSpace.wallProperties = new[] { Resources.Load<ItemStaticProperties>("Definitions/BuildingStaticProperties/Wall") };
        var terrain = Engine.Placeholder(typeof(TileTerrain)).GetComponent<TileTerrain>();
        terrain.transform.localScale = new Vector3(4f, 1f, 4f);
        terrain.renderer.sharedMaterial = new Material((Shader)null);
        terrain.m_atlas = Resources.Load<TerrainAtlas>("Terrain/TerrainAtlas");
        terrain.m_atlas.m_combined = new Texture2D(1024, 1024);
        Engine.Placeholder(typeof(CharacterDisplay)).GetComponent<CharacterDisplay>().m_characterTemplate = Prefab(typeof(CharacterSprite));

        var splash = Engine.Placeholder(typeof(SplashScreen));
        splash.AddComponent<GUITexture>();
        Engine.Placeholder(typeof(KillMe));
    }

    static GameObject Child(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent;
        return child;
    }

    /// <summary>A private serialized field, as the inspector sets it.</summary>
    static object Field(object owner, string name)
    {
        return owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
    }

    static MenuPage Page(MenuController menu, Type page)
    {
        var go = Prefab(page);
        go.transform.parent = menu.transform;
        var script = (MenuPage)go.GetComponent(page);
        script.menuController = menu;
        return script;
    }

    static GameObject Prefab(Type script)
    {
        return Engine.Placeholder(script, null, true);
    }
}
