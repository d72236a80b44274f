// Starts the plugin as BepInEx does inside the game, then prints the skins that each body ends with.
using System;
using System.Collections.Generic;
using System.Linq;
using RoR2;
using UnityEngine;

// The strings here are what the printed skin names resolve to; any token without an entry prints
// as the token itself.
Language english = new Language(new Dictionary<string, string>
{
    ["DEFAULT_SKIN"] = "Default",
    ["ENGI_BODY_NAME"] = "Engineer"
});
GameObject[] bodies =
{
    Host.CreateBody("EngiTurretBody", "EngiTurretMesh"),
    Host.CreateBody("EngiWalkerTurretBody", "EngiWalkerTurretMesh"),
    Host.CreateBody("EngiBody", "EngiMesh")
};
// Run fills the body catalog from this array in order, so FindBodyIndex below finds each body by
// name at its position, for example EngiBody at index 2.
Host.Run(english, bodies);

// Prints "none" for a null array as well as an empty one, so the default skin made by CreateBody,
// which has no skinDefParams, still gets a line for each field.
static string Names<T>(IEnumerable<T> items, Func<T, string> describe) => items == null || !items.Any() ? "none" : string.Join(", ", items.Select(describe));

foreach (GameObject body in bodies)
{
    Console.WriteLine(body.name);
    // FindSkinsForBody reads the model's skin controller as it stands after Run, so any skin added
    // during the start is listed after the default one.
    foreach (SkinDef skin in SkinCatalog.FindSkinsForBody(BodyCatalog.FindBodyIndex(body.name)))
    {
        Console.WriteLine($"  {skin.name}: {skin.nameToken} \"{english.GetLocalizedStringByToken(skin.nameToken)}\", base skins: {Names(skin.baseSkins, s => s.name)}, icon: {(skin.icon ? skin.icon.name : "none")}");
        Console.WriteLine($"    renderer infos: {Names(skin.skinDefParams?.rendererInfos, r => $"{r.renderer.name} {r.defaultMaterial.name} ({r.defaultMaterial.shader.name}) shadows {r.defaultShadowCastingMode}")}");
        Console.WriteLine($"    mesh replacements: {Names(skin.skinDefParams?.meshReplacements, m => $"{m.mesh.name} on {m.renderer.name}")}");
        Console.WriteLine($"    minion skin replacements: {Names(skin.skinDefParams?.minionSkinReplacements, m => $"{m.minionBodyPrefab.name} {m.minionSkin.name}")}");
    }
}
