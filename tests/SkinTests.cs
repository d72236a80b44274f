/*
 * Checks the skins, strings and warnings that the plugin produces when it is started through
 * Host.Run, the same way the example starts it. Each test builds three bodies in its fields, may
 * break one of them, runs the host with the console captured, and then inspects the skin
 * controllers, the language or the logged text. xUnit creates a new instance of the class for each
 * test, so the bodies and the language are fresh every time, while Host.Run resets the catalog
 * availability and registers the shader again for each game.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;
using Xunit;

// The plugin and the game keep static state, so the tests stay in this one class and run in turn.
public class SkinTests
{
    /// <summary>
    /// Each model starts with only the default skin at index 0 and one renderer named after the
    /// body's mesh.
    /// </summary>
    private readonly GameObject turret = Host.CreateBody("EngiTurretBody", "EngiTurretMesh");
    private readonly GameObject walker = Host.CreateBody("EngiWalkerTurretBody", "EngiWalkerTurretMesh");
    private readonly GameObject engi = Host.CreateBody("EngiBody", "EngiMesh");
    // One of the plugin's tokens is among the language's own strings, which load before the hook sets it.
    private readonly Language language = new Language(new Dictionary<string, string> { ["BRANELOR_SKIN_MADVETENGISKINDEF_NAME"] = "Engineer" });
    /// <summary>
    /// Set by Run so that tests can compare the bundle material's shader by reference with the one
    /// Host.Run registered.
    /// </summary>
    private Shader hgStandard;

    /// <summary>
    /// Follows the same path as SkinCatalog.FindSkinsForBody; it throws for a body without a
    /// ModelLocator, because GetComponent then gives null.
    /// </summary>
    private static ModelSkinController Controller(GameObject body) =>
        body.GetComponent<ModelLocator>().modelTransform.gameObject.GetComponent<ModelSkinController>();

    // Starts the plugin and the game as the example does; returns what the plugin logged.
    private string Run(params GameObject[] bodies)
    {
        // The plugin's Logger writes to Console, so swapping Console.Out captures its warnings as
        // text; the finally restores the real writer even when the start throws.
        TextWriter console = Console.Out;
        StringWriter log = new StringWriter();
        Console.SetOut(log);
        try
        {
            hgStandard = Host.Run(language, bodies);
        }
        finally
        {
            Console.SetOut(console);
        }
        return log.ToString();
    }

    [Fact]
    public void StartGivesTheBundleMaterialTheHGStandardShaderForEverySkin()
    {
        Run(turret, walker, engi);

        Material[] materials = new[] { turret, walker, engi }.Select(body => Controller(body).skins[1].skinDefParams.rendererInfos[0].defaultMaterial).ToArray();
        Assert.Equal("EngiNeoMat", materials[0].name);
        Assert.Same(hgStandard, materials[0].shader);
        Assert.All(materials, material => Assert.Same(materials[0], material));
    }

    [Fact]
    public void LoadStringsNamesTheSkinsAfterTheLanguagesOwnStrings()
    {
        Run(turret, walker, engi);

        Assert.Equal("Bungus Machine", language.GetLocalizedStringByToken("BRANELOR_SKIN_MADVETENGITURRETSKINDEF_NAME"));
        Assert.Equal("Bungus Cultivator", language.GetLocalizedStringByToken("BRANELOR_SKIN_MADVETENGITURRETWALKERSKINDEF_NAME"));
        // The language's own string for this token is "Engineer", so this passes only if the
        // plugin's string is set after LoadStrings has copied the own strings in.
        Assert.Equal("Agent Bungus", language.GetLocalizedStringByToken("BRANELOR_SKIN_MADVETENGISKINDEF_NAME"));
    }

    [Fact]
    public void EachTurretGetsItsSkinAfterTheDefaultOne()
    {
        var cases = new[]
        {
            (body: turret, skin: "MadVetEngiTurretSkinDef", token: "BRANELOR_SKIN_MADVETENGITURRETSKINDEF_NAME", mesh: "EngiTurretMesh"),
            (body: walker, skin: "MadVetEngiTurretWalkerSkinDef", token: "BRANELOR_SKIN_MADVETENGITURRETWALKERSKINDEF_NAME", mesh: "EngiWalkerTurretMesh")
        };
        // Taken before Run so that the checks can prove the original default skin object keeps
        // index 0.
        SkinDef[] defaultSkins = cases.Select(c => Controller(c.body).skins[0]).ToArray();

        Run(turret, walker, engi);

        for (int i = 0; i < cases.Length; i++)
        {
            ModelSkinController controller = Controller(cases[i].body);
            Assert.Equal(2, controller.skins.Length);
            Assert.Same(defaultSkins[i], controller.skins[0]);
            SkinDef skin = controller.skins[1];
            Assert.Equal(cases[i].skin, skin.name);
            Assert.Equal(cases[i].token, skin.nameToken);
            Assert.Same(controller.gameObject, skin.rootObject);
            Assert.Equal(new[] { defaultSkins[i] }, skin.baseSkins);
            // Single fails if the model has more than one renderer; both the renderer info and the
            // mesh replacement must point at this same renderer.
            Renderer renderer = controller.gameObject.GetComponentsInChildren<Renderer>().Single();
            CharacterModel.RendererInfo rendererInfo = Assert.Single(skin.skinDefParams.rendererInfos);
            Assert.Same(renderer, rendererInfo.renderer);
            Assert.Equal(ShadowCastingMode.On, rendererInfo.defaultShadowCastingMode);
            SkinDefParams.MeshReplacement meshReplacement = Assert.Single(skin.skinDefParams.meshReplacements);
            Assert.Equal(cases[i].mesh, meshReplacement.mesh.name);
            Assert.Same(renderer, meshReplacement.renderer);
        }
    }

    [Fact]
    public void EngineerSkinGetsTheIconAndTheTurretSkinsAsMinionSkins()
    {
        Run(turret, walker, engi);

        SkinDef skin = Controller(engi).skins[1];
        Assert.Equal("MadVetEngiSkinDef", skin.name);
        Assert.Equal("MadVetEngiSkinDefIcon", skin.icon.name);
        Assert.Equal("EngiMesh", skin.skinDefParams.meshReplacements.Single().mesh.name);
        SkinDefParams.MinionSkinReplacement[] minionSkins = skin.skinDefParams.minionSkinReplacements;
        // Expected in the order turret then walker, each pairing a body prefab with the skin added
        // to that body.
        Assert.Equal(new[] { turret, walker }, minionSkins.Select(m => m.minionBodyPrefab));
        Assert.Equal(new[] { Controller(turret).skins[1], Controller(walker).skins[1] }, minionSkins.Select(m => m.minionSkin));
    }

    [Theory]
    [InlineData("missing body", "Failed to add \"MadVetEngiTurretSkinDef\" skin because \"EngiTurretBody\" doesn't exist")]
    [InlineData("no ModelLocator", "Failed to add \"MadVetEngiTurretSkinDef\" skin to \"EngiTurretBody\" because it doesn't have \"ModelLocator\" component")]
    [InlineData("no ModelSkinController", "Failed to add \"MadVetEngiTurretSkinDef\" skin to \"EngiTurretBody\" because it doesn't have \"ModelSkinController\" component")]
    [InlineData("no renderer named", "Failed to add \"MadVetEngiTurretSkinDef\" skin to \"EngiTurretBody\"\n[Warning:MadVeteran_Engineer] Field causing issue: Renderer Infos, element: 0")]
    [InlineData("empty skins", "Failed to add \"MadVetEngiTurretSkinDef\" skin to \"EngiTurretBody\"\n[Warning:MadVeteran_Engineer] Field causing issue: Base Skins, element: 0")]
    public void TurretSkinIsNotAddedToAnIncompleteBody(string broken, string expectedWarning)
    {
        // body is what goes into the catalog, while Controller(turret) still reads the original
        // turret, so the final check works in every case.
        GameObject body = turret;
        switch (broken)
        {
            // Host.Run drops a null prefab, so the catalog holds no body with this name.
            case "missing body":
                body = null;
                break;
            case "no ModelLocator":
                body = new GameObject("EngiTurretBody");
                break;
            // The model is the body itself, which has a ModelLocator but no ModelSkinController.
            case "no ModelSkinController":
                body = new GameObject("EngiTurretBody");
                body.AddComponent<ModelLocator>().modelTransform = body.transform;
                break;
            // The only renderer gets the Engineer's mesh name, and the expected warning then
            // points at Renderer Infos element 0.
            case "no renderer named":
                Controller(turret).gameObject.GetComponentsInChildren<Renderer>().Single().name = "EngiMesh";
                break;
            // With no default skin at index 0, the expected warning reports Base Skins element 0.
            case "empty skins":
                Controller(turret).skins = Array.Empty<SkinDef>();
                break;
        }
        // Kept so that the last assert can show by reference that a failed add leaves the
        // controller's array as it was.
        SkinDef[] skins = Controller(turret).skins;

        string log = Run(body, walker, engi);

        Assert.Contains("[Warning:MadVeteran_Engineer] " + expectedWarning + "\n", log);
        Assert.Same(skins, Controller(turret).skins);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void EngineerSkinIsNotAddedWithoutATurretSkinWhileTheOtherSkinsGoIn(int element)
    {
        GameObject[] turrets = { turret, walker };
        // Taking away that turret's default skin makes its own skin fail, so the Engineer skin
        // lacks the minion skin at this element.
        Controller(turrets[element]).skins = Array.Empty<SkinDef>();

        string log = Run(turret, walker, engi);

        Assert.Contains("[Warning:MadVeteran_Engineer] Failed to add \"MadVetEngiSkinDef\" skin to \"EngiBody\"\n[Warning:MadVeteran_Engineer] Field causing issue: Minion Skin Replacements, element: " + element + "\n", log);
        // Only the default skin remains on the Engineer, yet the other turret still ends with two
        // skins.
        Assert.Single(Controller(engi).skins);
        Assert.Equal(2, Controller(turrets[1 - element]).skins.Length);
    }
}
