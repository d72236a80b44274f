// Does the part of BepInEx and the game that starts the plugin, with the stand-ins of stubs/.
using System.Linq;
using MadVeteran_Engineer;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

public static class Host
{
    // The game's content as the plugin expects it: a body prefab whose model holds a skin
    // controller with the game's default skin at index 0, and a child renderer.
    public static GameObject CreateBody(string bodyName, string rendererName)
    {
        GameObject model = new GameObject("mdl" + bodyName);
        SkinDef defaultSkin = ScriptableObject.CreateInstance<SkinDef>();
        defaultSkin.name = "skin" + bodyName + "Default";
        defaultSkin.nameToken = "DEFAULT_SKIN";
        model.AddComponent<ModelSkinController>().skins = new[] { defaultSkin };
        GameObject renderer = new GameObject(rendererName);
        renderer.AddComponent<Renderer>();
        renderer.transform.parent = model.transform;

        GameObject body = new GameObject(bodyName);
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        return body;
    }

    // A new game: the HGStandard shader is registered and the body catalog is not available yet.
    // Then BepInEx adds the plugin to its manager object and the engine calls Start; then the game
    // sets the body prefabs, makes the catalog available and loads the language's strings.
    public static Shader Run(Language language, params GameObject[] bodyPrefabs)
    {
        Shader hgStandard = new Shader { name = "HGStandard" };
        Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", hgStandard);
        BodyCatalog.availability = default;

        GameObject manager = new GameObject("BepInEx_Manager");
        manager.AddComponent<MadVeteran_EngineerPlugin>();
        manager.SendMessage("Start");

        BodyCatalog.SetBodyPrefabs(bodyPrefabs.Where(prefab => prefab).ToArray());
        BodyCatalog.availability.MakeAvailable();
        language.LoadStrings();
        return hgStandard;
    }
}
