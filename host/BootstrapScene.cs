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

        var guiControllers = Engine.Placeholder(typeof(GUIControllers)).GetComponent<GUIControllers>();
        guiControllers.controllerPrefabList = typeof(GUIController).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(GUIController)) && !t.IsAbstract)
            .Select(t => Engine.Placeholder(t, null, true)).ToList();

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

        var camera = Engine.Placeholder(typeof(Camera), "Main Camera");
        camera.AddComponent<CameraControl>();
        Engine.Placeholder(typeof(Camera), "GUICamera").AddComponent<UICamera>();
        var gridSpace = Engine.Placeholder(typeof(GridSpace)).GetComponent<GridSpace>();
        gridSpace.clickTargetPrefab = Prefab(typeof(GroundClickTarget));
        gridSpace.clickTargetPrefab.AddComponent<ItemInstance>();
        Engine.Placeholder(typeof(TileTerrain));
        Engine.Placeholder(typeof(CharacterDisplay)).GetComponent<CharacterDisplay>().m_characterTemplate = Prefab(typeof(CharacterSprite));

        var splash = Engine.Placeholder(typeof(SplashScreen));
        splash.AddComponent<GUITexture>();
        Engine.Placeholder(typeof(KillMe));
    }

    static GameObject Prefab(Type script)
    {
        return Engine.Placeholder(script, null, true);
    }
}
