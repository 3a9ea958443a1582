/*
 * Builds the bootstrap scene's root objects. Register hands Build to Engine.RegisterScene under
 * Name. Build creates the loader object and one placeholder per root script, then fills in the
 * serialized references those scripts read: child objects, page and list item prefabs, shop
 * configurations and camera settings. The helpers find a controller among the generated GUI
 * controller prefabs, re-home a page prefab under its menu, create named children and read private
 * fields by reflection. The controller prefab list has to be filled before any Controller or Page
 * call, because both search guiControllers.controllerPrefabList.
 */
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
        Engine.Placeholder(typeof(TestMenu));

        // Every concrete GUIController subclass in that assembly gets one prefab placeholder, so
        // Controller<T> can find any of them later. Abstract subclasses are skipped because no
        // component of an abstract type can be created.
        var guiControllers = Engine.Placeholder(typeof(GUIControllers)).GetComponent<GUIControllers>();
        guiControllers.controllerPrefabList = typeof(GUIController).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(GUIController)) && !t.IsAbstract)
            .Select(t => Engine.Placeholder(t, null, true)).ToList();
        var home = Controller<HomeController>(guiControllers);
        // Each of Home's two option groups gets the button that belongs to it.
        home.menuOptions.menuButton = home.menuOptionsButton;
        home.buildOptions.menuButton = home.buildOptionsButton;
        home.menuOptionsButton.gameObject.AddComponent<MissionListenerWidget>();
        home.buildOptionsButton.gameObject.AddComponent<MissionListenerWidget>();
        // The true argument includes inactive children. Every MenuOptionsGroup under any
        // controller prefab gets a collider-equipped button prefab for its options. Its menu
        // button is then moved up to sit beside the group under the group's parent.
        foreach (var group in guiControllers.controllerPrefabList.SelectMany(p => p.GetComponentsInChildren<MenuOptionsGroup>(true)))
        {
            group.menuOptionPrefab = Prefab(typeof(UIBasicButton));
            group.menuOptionPrefab.AddComponent<BoxCollider>();
            group.menuButton.transform.parent = group.transform.parent;
        }
        var matchmaking = Controller<MatchmakingMenuController>(guiControllers);
        // The main page doubles as the start page, so both fields hold the same instance.
        matchmaking.startMenuPage = matchmaking.mainPage = Page<MatchmakingMenu_Main>(matchmaking);
        matchmaking.hitListPage = Page<MatchmakingMenu_HitList>(matchmaking);
        matchmaking.historyPage = Page<MatchmakingMenu_History>(matchmaking);
        foreach (var tab in new[] { matchmaking.matchesTab, matchmaking.hitlistTab, matchmaking.historyTab })
        {
            // Each tab becomes an image button whose target is a new sprite on the same object,
            // and it is moved under tabParent.
            tab.gameObject.AddComponent<UIImageButton>().target = tab.gameObject.AddComponent<UISprite>();
            tab.transform.parent = matchmaking.tabParent.transform;
        }
        // The tab parent and background join the objects that are switched on when the menu opens.
        matchmaking.stuffToTurnOnWhenOpen.AddRange(new[] { matchmaking.tabParent, matchmaking.background });
        var staging = Controller<StagingController2>(guiControllers);
        staging.spyOptions.menuButton = staging.spyButton;
        staging.selectSoldiersController.gameObject.AddComponent<BoxCollider>();
        // One SpyButtonData is made per spy kind. Its icon and label are new children of the
        // staging controller named after the kind, e.g. "DroneBuyMe" and "DroneCount".
        staging.spyButtons = new[] { "Rover", "Drone", "Satellite" }.Select(spy => new StagingController2.SpyButtonData
        {
            button = Prefab(typeof(UIBasicButton)), buyMeIcon = Child(staging.transform, spy + "BuyMe"), label = Child(staging.transform, spy + "Count").AddComponent<UILabel>()
        }).ToArray();
        // All three fields are private serialized fields, so Field reads them one level at a time.
        // The cast requires itemEquipSlots to be a List of UIEquipmentEquippedSlot, and the three
        // slots below are added to that list in place.
        var gearSlots = (System.Collections.Generic.List<UIEquipmentEquippedSlot>)Field(Field(Field(staging, "equipController"), "equippedManager"), "itemEquipSlots");
        for (int i = 0; i < 3; i++)
        {
            gearSlots.Add(Prefab(typeof(UIEquipmentEquippedSlot)).GetComponent<UIEquipmentEquippedSlot>());
        }
        var hud = Controller<ResourceHUDController>(guiControllers);
        foreach (var slider in new[] { hud.oilSlider, hud.scrapSlider, hud.energySlider })
        {
            // Each resource slider gets a "Preview" child carrying a filled sprite.
            Child(slider.transform, "Preview").AddComponent<UIFilledSprite>();
        }
        // Every unit list under the controller prefabs gets its own newly built item prefab. The
        // training and equipment pages do not exist yet at this point, so their lists are set
        // separately after the pages are made.
        foreach (var list in guiControllers.controllerPrefabList.SelectMany(p => p.GetComponentsInChildren<UI_UnitList>(true)))
        {
            list.listItemPrefab = ListItemPrefab();
        }
        var store = Controller<StoreMenuController>(guiControllers);
        // Resources.Load returns null when no asset of that type is at the path, in which case
        // iapShop stays null.
        store.iapShop = Resources.Load<ShopPlacementConfiguration>("Definitions/ShopPlacementConfiguration/IAPShop");
        store.currentShop = null;
        store.startMenuPage = null;
        store.dragPanel.gameObject.AddComponent<UIDraggablePanel>();
        Controller<NotificationController>(guiControllers).notificationTextPrefab = Prefab(typeof(UI_NotificationLabel));
        var settings = Controller<SettingsMenuController>(guiControllers);
        settings.startMenuPage = null;
        // Both toggles send their events to the settings controller's own object, each under its
        // own function name.
        settings.buildingNotificationToggle.eventReceiver = settings.tauntToggle.eventReceiver = settings.gameObject;
        settings.buildingNotificationToggle.functionName = "ToggleNotification";
        settings.tauntToggle.functionName = "ToggleTaunts";
        foreach (var category in new[] { "Music", "SFX", "UI" })
        {
            // Each category gets a child such as "MusicVolume". Its slider thumb is a "Thumb"
            // child, and its UI_VolumeSlider modifies only that category.
            var volume = Child(settings.transform, category + "Volume");
            volume.AddComponent<UISlider>().thumb = Child(volume.transform, "Thumb").transform;
            volume.AddComponent<UI_VolumeSlider>().categoriesToModify.Add(category);
        }

        var alliance = Controller<AllianceMenuController>(guiControllers);
        alliance.startMenuPage = null;
        alliance.homePage = Page<AllianceMenu_HomePage>(alliance);
        alliance.allyListPage = Page<AllianceMenu_AllyListPage>(alliance);
        alliance.viewOtherAlliancePage = Page<AllianceMenu_ViewOtherAlliancePage>(alliance);
        alliance.invitePage = Page<AllianceMenu_InvitePage>(alliance);
        alliance.createPage = Page<AllianceMenu_CreatePage>(alliance);
        alliance.changeSpecialtyPage = Page<AllianceMenu_ChangeSpecialtyPage>(alliance);
        alliance.leaveAlliancePage = Page<AllianceMenu_LeavePage>(alliance);
        // This loop runs after the alliance pages have been parented under their controller, so
        // player lists inside those pages are reached too.
        foreach (var list in guiControllers.controllerPrefabList.SelectMany(p => p.GetComponentsInChildren<UI_PlayerList>(true)))
        {
            list.playerListItemPrefab = Prefab(typeof(UI_PlayerListItem));
            list.gameObject.AddComponent<UIDraggablePanel>();
        }

        hud.scrapButton.gameObject.AddComponent<Animation>();
        hud.oilButton.gameObject.AddComponent<Animation>();
        var build = Controller<BuildController>(guiControllers);
        build.resourceShop = Resources.Load<ShopPlacementConfiguration>("Definitions/ShopPlacementConfiguration/ResourceShop");
        build.turretShop = Resources.Load<ShopPlacementConfiguration>("Definitions/ShopPlacementConfiguration/DefenseShop");
        build.buildingShop = Resources.Load<ShopPlacementConfiguration>("Definitions/ShopPlacementConfiguration/CombatShop");
        build.dragPanel.gameObject.AddComponent<UIDraggablePanel>();

        // Only a start page whose type is exactly MenuPage is cleared. Start pages of derived page
        // types are kept.
        foreach (var menu in guiControllers.controllerPrefabList.Select(p => p.GetComponent<MenuController>()).Where(m => m != null && m.startMenuPage != null && m.startMenuPage.GetType() == typeof(MenuPage)))
        {
            menu.startMenuPage = null;
        }
        var details = Controller<BuildingDetailMenuController>(guiControllers);
        details.detailsPage = Page<BuildingDetailMenu_Details>(details);
        details.equipmentPage = Page<BuildingDetailMenu_Equipment>(details);
        details.scrapPage = Page<BuildingDetailMenu_Scrap>(details);
        details.trainingPage = Page<BuildingDetailMenu_Training>(details);
        details.upgradePage = Page<BuildingDetailMenu_Upgrade>(details);
        // The cast holds because trainingPage was just set from Page<BuildingDetailMenu_Training>.
        // The concrete type is needed to reach unitList, dragArea and unitQueue.
        var training = (BuildingDetailMenu_Training)details.trainingPage;
        training.unitList.listItemPrefab = ListItemPrefab();
        training.dragArea.AddComponent<UIDraggablePanel>();
        training.unitQueue.firstItem.icon.gameObject.AddComponent<SpriteScale>();
        var equipment = (BuildingDetailMenu_Equipment)details.equipmentPage;
        equipment.unitList.listItemPrefab = ListItemPrefab();
        equipment.dragArea.AddComponent<UIDraggablePanel>();
        // Three equipment slot prefabs are moved under equipmentSlots and registered in its Slots
        // list, so the list and the hierarchy agree.
        for (int i = 0; i < 3; i++)
        {
            var slot = Prefab(typeof(UI_EquipmentSlot)).GetComponent<UI_EquipmentSlot>();
            slot.transform.parent = equipment.equipmentSlots.transform;
            equipment.equipmentSlots.Slots.Add(slot);
        }
        // This runs after the detail pages exist, so panels inside them also get their "Label"
        // child.
        foreach (var panel in guiControllers.controllerPrefabList.SelectMany(p => p.GetComponentsInChildren<ItemDetailPanel>(true)))
        {
            Child(panel.summaryLabelParent.transform, "Label").AddComponent<UILabel>();
        }

        // Every basic button under any controller prefab, pages included, gets a collider. Button
        // prefabs built separately above got theirs when they were made.
        foreach (var button in guiControllers.controllerPrefabList.SelectMany(p => p.GetComponentsInChildren<UIBasicButton>(true)))
        {
            button.gameObject.AddComponent<BoxCollider>();
        }

        var apocGUI = Engine.Placeholder(typeof(ApocGUI)).GetComponent<ApocGUI>();
        // Each dialog field gets its own DialogBox prefab instead of sharing one object.
        apocGUI.userInputDialogPrefab = Prefab(typeof(DialogBox));
        apocGUI.errorDialogPrefab = Prefab(typeof(DialogBox));
        apocGUI.dialogBoxPrefab = Prefab(typeof(DialogBox));
        apocGUI.lootPreviewPrefab = Prefab(typeof(UI_LootPreviewPopup));
        apocGUI.hintPopupPrefabLeft = Prefab(typeof(UI_HintPopup));
        apocGUI.hintPopupPrefabRight = Prefab(typeof(UI_HintPopup));
        apocGUI.largeShoutOutPrefab = Prefab(typeof(UI_LargeShoutOut));
        apocGUI.smallShoutOutPrefab = Prefab(typeof(UI_SmallShoutOut));
        apocGUI.systemMessagePrefab = Prefab(typeof(UI_SystemMessageDisplay));

        Engine.Placeholder(typeof(InputManager)).AddComponent<FingerGestures>();

        // The main camera carries a disabled BlurAndPause. From (100, 100, -100), a yaw of -45
        // degrees points at the origin horizontally. A pitch of 35.26 degrees equals atan(100 /
        // sqrt(100² + 100²)), so the camera looks straight at the world origin.
        var camera = Engine.Placeholder(typeof(BlurAndPause), "Main Camera");
        camera.GetComponent<BlurAndPause>().enabled = false;
        camera.AddComponent<Camera>().fieldOfView = 15f;
        camera.AddComponent<CameraControl>();
        camera.transform.position = new Vector3(100f, 100f, -100f);
        camera.transform.rotation = Quaternion.Euler(35.26f, -45f, 0f);
        // NameToLayer gives the layer's index n, and 1 << n is the mask with only that bit set, so
        // the GUI camera takes events from that one layer.
        Engine.Placeholder(typeof(Camera), "GUICamera").AddComponent<UICamera>().eventReceiverMask = 1 << LayerMask.NameToLayer("ngui 2D");
        var gridSpace = Engine.Placeholder(typeof(GridSpace)).GetComponent<GridSpace>();
        gridSpace.clickTargetPrefab = Prefab(typeof(GroundClickTarget));
        gridSpace.clickTargetPrefab.AddComponent<ItemInstance>();
        var loot = gridSpace.collectIconPrefab.lootEffect;
        loot.gameObject.AddComponent<Animation>();
        loot.lootSprite.gameObject.AddComponent<SpriteScale>();
        // The loot sprite names are the LootType enum names in declaration order.
        loot.lootSprite.lootSprites = Enum.GetNames(typeof(LootEffect.LootType));
        gridSpace.gameObject.layer = LayerMask.NameToLayer("Grid");
        ((BoxCollider)gridSpace.collider).size = new Vector3(300f, 1f, 300f);
        gridSpace.wallProperties = new[] { Resources.Load<ItemStaticProperties>("Definitions/BuildingStaticProperties/Wall") };
        var terrain = Engine.Placeholder(typeof(TileTerrain)).GetComponent<TileTerrain>();
        terrain.transform.localScale = new Vector3(4f, 1f, 4f);
        // The atlas is used directly, so a terrain atlas asset must exist at that Resources path.
        // Its combined texture is replaced with a new 1024 by 1024 one.
        terrain.renderer.sharedMaterial = new Material((Shader)null);
        terrain.m_atlas = Resources.Load<TerrainAtlas>("Terrain/TerrainAtlas");
        terrain.m_atlas.m_combined = new Texture2D(1024, 1024);
        terrain.m_generation.randomSeed = 7; // the scene's own seed, not the clock's: some seeds never finish their roads
        Engine.Placeholder(typeof(CharacterDisplay)).GetComponent<CharacterDisplay>().m_characterTemplate = Prefab(typeof(CharacterSprite));

        Engine.Placeholder(typeof(SplashScreen)).AddComponent<GUITexture>();
        Engine.Placeholder(typeof(KillMe));
    }

    static T Controller<T>(GUIControllers controllers) where T : Component
    {
        // Returns the first controller prefab that has a T component. First throws
        // InvalidOperationException when none has one, so every controller type Build asks for
        // must be among the generated prefabs.
        return controllers.controllerPrefabList.Select(p => p.GetComponent<T>()).First(c => c != null);
    }

    static T Page<T>(MenuController menu) where T : MenuPage
    {
        // A new page prefab is created. The object its menuController points to is destroyed
        // immediately rather than at frame end, then the page is parented under menu and pointed
        // at it.
        var page = Prefab(typeof(T)).GetComponent<T>();
        UnityEngine.Object.DestroyImmediate(page.menuController.gameObject);
        page.transform.parent = menu.transform;
        page.menuController = menu;
        return page;
    }

    /// <summary>A store tile: the item button and the list entry carrying it.</summary>
    static GameObject ListItemPrefab()
    {
        // Each call builds a new button object with a collider and a UI_UnitListItem whose
        // background is a "background" child sprite, so no two lists share an item prefab.
        var item = Prefab(typeof(ItemDisplayButton));
        item.AddComponent<BoxCollider>();
        item.AddComponent<UI_UnitListItem>().background = Child(item.transform, "background").AddComponent<UISprite>();
        return item;
    }

    static GameObject Child(Transform parent, string name)
    {
        // No lookup is done, so calling this twice with one name makes two children with that
        // name.
        var child = new GameObject(name);
        child.transform.parent = parent;
        return child;
    }

    /// <summary>A private serialized field, as the inspector sets it.</summary>
    static object Field(object owner, string name)
    {
        // Only non-public instance fields declared on the owner's runtime type are found; private
        // fields of base classes are not. An unknown name makes GetField return null and GetValue
        // throw.
        return owner.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(owner);
    }

    static GameObject Prefab(Type script)
    {
        // This is the same placeholder call Build uses for the controller prefabs.
        return Engine.Placeholder(script, null, true);
    }
}
