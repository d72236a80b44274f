/*
 * A BepInEx plugin that adds one extra skin each to the engineer body and its two turret bodies.
 * On Start it loads an asset bundle embedded in the assembly, gives a bundled material the game's
 * standard shader, and hooks the game's language loading so three name tokens get display text.
 * Once the body catalog is available, it builds a SkinDef for each body from bundled meshes and
 * materials and appends it to that model's skin list. Each field assignment runs through
 * TryCatchThrow, so any failure is logged by field label, and by array element when a ThrowIf
 * helper fires. On failure that body's skin list is left as it was.
 */
using BepInEx;
using BepInEx.Logging;
using RoR2.ContentManagement;
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Rendering;

namespace MadVeteran_Engineer
{
    /// <summary>
    /// The first argument is the plugin's unique id, the second its display name and the third its
    /// version string.
    /// </summary>
    [BepInPlugin("com.BraneLor.MadVeteran_Engineer", "MadVeteran_Engineer", "1.0.0")]
    public class MadVeteran_EngineerPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set once in Start; static so the static callbacks below can reach the plugin's logger.
        /// </summary>
        internal static MadVeteran_EngineerPlugin Instance
        {
            get;
            private set;
        }
        /// <summary>
        /// Null until Start has assigned Instance, so the logging calls below rely on Start having
        /// run first.
        /// </summary>
        internal static ManualLogSource InstanceLogger => Instance?.Logger;



        /// <summary>
        /// Loaded once in Start and read later by ReplaceShaders and by every skin builder, all of
        /// which run after Start.
        /// </summary>
        private static AssetBundle assetBundle;
        /// <summary>
        /// Collects each material whose shader was swapped in LoadMaterialsWithReplacedShader;
        /// nothing in this class removes entries.
        /// </summary>
        private static readonly List<Material> materialsWithRoRShader = new List<Material>();



        /// <summary>
        /// Unity calls Start once on the plugin component. The bundle must be loaded before
        /// ReplaceShaders runs, and before the catalog callback that reads it.
        /// </summary>
        private void Start()
        {
            Instance = this;

            // The manifest resource name combines the assembly's default namespace with the
            // embedded file name; it must match exactly or no stream is returned.
            Assembly thisExecutingAssembly = Assembly.GetExecutingAssembly();
            using (Stream assetStream = thisExecutingAssembly.GetManifestResourceStream("MadVeteran_Engineer.branelormadveteran_engineer"))
            {
                // The using block disposes the stream as soon as LoadFromStream returns.
                assetBundle = AssetBundle.LoadFromStream(assetStream);
            }

            // Defers skin creation until the body catalog is ready, because the builders look up
            // body prefabs and indices by name.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Detours Language.LoadStrings through LanguageLoadStrings, which receives the
            // original method as a delegate so it can call it first.
            MonoMod.RuntimeDetour.HookGen.HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), (Action<Action<Language>, Language>)LanguageLoadStrings);
            ReplaceShaders();
        }



        private static void ReplaceShaders()
        {
            // Pairs one game shader address with the bundled material paths that should use it.
            // The same material is later set as the default material in all three skins.
            LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Skins/SkinAsset/Vanilla/MadVeteran/NeoEngi/EngiNeoMat.mat");
        }

        /// <summary>
        /// For each bundled material path, loads the material and assigns the shader fetched once
        /// from Addressables. It also records the material in materialsWithRoRShader.
        /// </summary>
        private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
        {
            // WaitForCompletion blocks until the addressable shader is loaded, so the shader is
            // ready before any material is touched.
            Shader shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();
            foreach (string materialPath in materialPaths)
            {
                // LoadAsset returns null when the path is not in the bundle, and the shader
                // assignment below then throws.
                Material material = assetBundle.LoadAsset<Material>(materialPath);
                material.shader = shader;

                materialsWithRoRShader.Add(material);
            }
        }



        /// <summary>
        /// Runs the original loader first so the game's strings are in place, then adds these three
        /// tokens on top. They match the nameToken values set in the three skin builders.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            orig(self);
            self.SetStringByToken("BRANELOR_SKIN_MADVETENGITURRETSKINDEF_NAME", "Bungus Machine");
            self.SetStringByToken("BRANELOR_SKIN_MADVETENGITURRETWALKERSKINDEF_NAME", "Bungus Cultivator");
            self.SetStringByToken("BRANELOR_SKIN_MADVETENGISKINDEF_NAME", "Agent Bungus");
        }



        /// <summary>
        /// The two turret skins are appended first, because the engineer skin's minion replacements
        /// search the skin catalog for skins with those turret skin names.
        /// </summary>
        private static void BodyCatalogInit()
        {
            AddEngiTurretBodyMadVetEngiTurretSkinDefSkin();
            AddEngiWalkerTurretBodyMadVetEngiTurretWalkerSkinDefSkin();

            AddEngiBodyMadVetEngiSkinDefSkin();
        }



        /// <summary>
        /// Builds the first turret skin. It finds the body prefab, its model object and
        /// ModelSkinController, fills a new SkinDef and SkinDefParams field by field, then appends
        /// the skin. Missing components log a warning and return; any thrown error is caught below.
        /// </summary>
        private static void AddEngiTurretBodyMadVetEngiTurretSkinDefSkin()
        {
            string bodyName = "EngiTurretBody";
            string skinDefName = "MadVetEngiTurretSkinDef";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                // Unity's overloaded bool test treats a destroyed or missing object as false, not
                // just a null reference.
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelLocator)}\" component");
                    return;
                }

                GameObject gameObject = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = gameObject ? gameObject.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelSkinController)}\" component");
                    return;
                }

                // Passing true includes inactive child renderers, so a mesh renderer that starts
                // disabled can still be found by name.
                Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
                Light[] lights = gameObject.GetComponentsInChildren<Light>(true);

                // SkinDefParams holds the replacement arrays and is linked to the SkinDef before
                // any of them are filled.
                SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
                SkinDefParams skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
                skin.skinDefParams = skinParams;

                // The label given to TryCatchThrow becomes the FieldException message, which the
                // catch block logs as the field causing the issue.
                TryCatchThrow("Icon", () => skin.icon = null);
                skin.name = skinDefName;
                skin.nameToken = "BRANELOR_SKIN_MADVETENGITURRETSKINDEF_NAME";
                skin.rootObject = gameObject;

                // Uses the model's first existing skin as the base. If skins is null or empty,
                // ThrowIfOutOfBounds raises ElementException(0). TryCatchThrow wraps it as
                // FieldException("Base Skins"), so the log reads "Field causing issue: Base Skins,
                // element: 0".
                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { ThrowIfOutOfBounds(0, "Index 0 is out of bounds of skins array", skinController.skins, 0) });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);

                TryCatchThrow("Game Object Activations", () => skinParams.gameObjectActivations = Array.Empty<SkinDefParams.GameObjectActivation>());
                // Targets the child renderer whose name is exactly EngiTurretMesh. If no renderer
                // has that name, FirstOrDefault yields null and ThrowIfNull reports element 0 of
                // this array.
                TryCatchThrow("Renderer Infos", () => skinParams.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Skins/SkinAsset/Vanilla/MadVeteran/NeoEngi/EngiNeoMat.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = ThrowIfNull(0, "There is no renderer with the name \"EngiTurretMesh\"", renderers.FirstOrDefault(r => r.name == "EngiTurretMesh"))
                    }
                });
                TryCatchThrow("Mesh Replacements", () => skinParams.meshReplacements = new SkinDefParams.MeshReplacement[]
                {
                    new SkinDefParams.MeshReplacement
                    {
                        // Swaps in the bundled mesh on the same named renderer that received the
                        // material above. A mesh path missing from the bundle gives a null mesh
                        // without throwing.
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\MadVeteran_Engineer\Meshes\EngiTurretMesh.mesh"),
                        renderer = ThrowIfNull(0, "There is no renderer with the name \"EngiTurretMesh\"", renderers.FirstOrDefault(r => r.name == "EngiTurretMesh"))
                    }
                });
                // No light overrides for this skin; the array is empty rather than null.
                TryCatchThrow("Light Infos", () => skinParams.lightReplacements = new CharacterModel.LightInfo[]
                {
                });
                TryCatchThrow("Minion Skin Replacements", () => skinParams.minionSkinReplacements = Array.Empty<SkinDefParams.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skinParams.projectileGhostReplacements = Array.Empty<SkinDefParams.ProjectileGhostReplacement>());

                // Appending is done only after every field succeeded. For example, a skins array
                // of length 2 is resized to length 3 and the new skin stored at index 2, so
                // existing skins keep their indices.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
            }
            catch (FieldException ex)
            {
                // An ElementException inside means a ThrowIf helper rejected one entry, so its
                // index and message are logged as well. Any other inner exception is logged with
                // just the field label.
                if (ex.InnerException is ElementException innerException)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {ex.Message}, element: {innerException.Index}");
                    InstanceLogger.LogWarning(innerException.Message);
                    InstanceLogger.LogError(ex.InnerException);
                }
                else
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {ex.Message}");
                    InstanceLogger.LogError(ex.InnerException);
                }
            }
            catch (Exception ex)
            {
                // Reached by errors thrown outside TryCatchThrow, such as those from the lookups
                // or the final resize.
                InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Same steps as the first turret builder, applied to the walker turret body. It uses its
        /// own skin name, name token, renderer name and mesh path.
        /// </summary>
        private static void AddEngiWalkerTurretBodyMadVetEngiTurretWalkerSkinDefSkin()
        {
            string bodyName = "EngiWalkerTurretBody";
            string skinDefName = "MadVetEngiTurretWalkerSkinDef";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelLocator)}\" component");
                    return;
                }

                GameObject gameObject = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = gameObject ? gameObject.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelSkinController)}\" component");
                    return;
                }

                Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
                Light[] lights = gameObject.GetComponentsInChildren<Light>(true);

                SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
                SkinDefParams skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
                skin.skinDefParams = skinParams;

                TryCatchThrow("Icon", () => skin.icon = null);
                skin.name = skinDefName;
                skin.nameToken = "BRANELOR_SKIN_MADVETENGITURRETWALKERSKINDEF_NAME";
                skin.rootObject = gameObject;

                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { ThrowIfOutOfBounds(0, "Index 0 is out of bounds of skins array", skinController.skins, 0) });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);

                TryCatchThrow("Game Object Activations", () => skinParams.gameObjectActivations = Array.Empty<SkinDefParams.GameObjectActivation>());
                TryCatchThrow("Renderer Infos", () => skinParams.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Skins/SkinAsset/Vanilla/MadVeteran/NeoEngi/EngiNeoMat.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = ThrowIfNull(0, "There is no renderer with the name \"EngiWalkerTurretMesh\"", renderers.FirstOrDefault(r => r.name == "EngiWalkerTurretMesh"))
                    }
                });
                TryCatchThrow("Mesh Replacements", () => skinParams.meshReplacements = new SkinDefParams.MeshReplacement[]
                {
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\MadVeteran_Engineer\Meshes\EngiWalkerTurretMesh.mesh"),
                        renderer = ThrowIfNull(0, "There is no renderer with the name \"EngiWalkerTurretMesh\"", renderers.FirstOrDefault(r => r.name == "EngiWalkerTurretMesh"))
                    }
                });
                TryCatchThrow("Light Infos", () => skinParams.lightReplacements = new CharacterModel.LightInfo[]
                {
                });
                TryCatchThrow("Minion Skin Replacements", () => skinParams.minionSkinReplacements = Array.Empty<SkinDefParams.MinionSkinReplacement>());
                TryCatchThrow("Projectile Ghost Replacements", () => skinParams.projectileGhostReplacements = Array.Empty<SkinDefParams.ProjectileGhostReplacement>());

                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
            }
            catch (FieldException ex)
            {
                if (ex.InnerException is ElementException innerException)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {ex.Message}, element: {innerException.Index}");
                    InstanceLogger.LogWarning(innerException.Message);
                    InstanceLogger.LogError(ex.InnerException);
                }
                else
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {ex.Message}");
                    InstanceLogger.LogError(ex.InnerException);
                }
            }
            catch (Exception ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(ex);
            }
        }

        /// <summary>
        /// Same steps as the turret builders for the engineer body, but it also sets an icon. It
        /// also fills minion replacements that point at the two turret skins appended earlier.
        /// </summary>
        private static void AddEngiBodyMadVetEngiSkinDefSkin()
        {
            string bodyName = "EngiBody";
            string skinDefName = "MadVetEngiSkinDef";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                if (!bodyPrefab)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin because \"{bodyName}\" doesn't exist");
                    return;
                }

                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                if (!modelLocator)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelLocator)}\" component");
                    return;
                }

                GameObject gameObject = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = gameObject ? gameObject.GetComponent<ModelSkinController>() : null;
                if (!skinController)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\" because it doesn't have \"{nameof(ModelSkinController)}\" component");
                    return;
                }

                Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>(true);
                Light[] lights = gameObject.GetComponentsInChildren<Light>(true);

                SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
                SkinDefParams skinParams = ScriptableObject.CreateInstance<SkinDefParams>();
                skin.skinDefParams = skinParams;

                // A missing icon path gives a null sprite, not an exception, so this field does
                // not fail on its own.
                TryCatchThrow("Icon", () => skin.icon = assetBundle.LoadAsset<Sprite>(@"Assets\SkinMods\MadVeteran_Engineer\Icons\MadVetEngiSkinDefIcon.png"));
                skin.name = skinDefName;
                skin.nameToken = "BRANELOR_SKIN_MADVETENGISKINDEF_NAME";
                skin.rootObject = gameObject;

                TryCatchThrow("Base Skins", () => skin.baseSkins = new SkinDef[] { ThrowIfOutOfBounds(0, "Index 0 is out of bounds of skins array", skinController.skins, 0) });
                TryCatchThrow("Unlockable Name", () => skin.unlockableDef = null);

                TryCatchThrow("Game Object Activations", () => skinParams.gameObjectActivations = Array.Empty<SkinDefParams.GameObjectActivation>());
                TryCatchThrow("Renderer Infos", () => skinParams.rendererInfos = new CharacterModel.RendererInfo[]
                {
                    new CharacterModel.RendererInfo
                    {
                        defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Skins/SkinAsset/Vanilla/MadVeteran/NeoEngi/EngiNeoMat.mat"),
                        defaultShadowCastingMode = ShadowCastingMode.On,
                        ignoreOverlays = false,
                        renderer = ThrowIfNull(0, "There is no renderer with the name \"EngiMesh\"", renderers.FirstOrDefault(r => r.name == "EngiMesh"))
                    }
                });
                TryCatchThrow("Mesh Replacements", () => skinParams.meshReplacements = new SkinDefParams.MeshReplacement[]
                {
                    new SkinDefParams.MeshReplacement
                    {
                        mesh = assetBundle.LoadAsset<Mesh>(@"Assets\SkinMods\MadVeteran_Engineer\Meshes\EngiMesh.mesh"),
                        renderer = ThrowIfNull(0, "There is no renderer with the name \"EngiMesh\"", renderers.FirstOrDefault(r => r.name == "EngiMesh"))
                    }
                });
                TryCatchThrow("Light Infos", () => skinParams.lightReplacements = new CharacterModel.LightInfo[]
                {
                });
                // Each entry passes its own array position (0 or 1) to the ThrowIf helpers. For
                // each, ThrowIfEquals rejects BodyIndex.None from the body lookup, and ThrowIfNull
                // rejects a missing skin name. A failure in the second entry is therefore logged
                // as element 1.
                TryCatchThrow("Minion Skin Replacements", () => skinParams.minionSkinReplacements = new SkinDefParams.MinionSkinReplacement[]
                {
                    new SkinDefParams.MinionSkinReplacement
                    {
                        // The prefab lookup is not checked here; only the body index used for the
                        // skin search goes through ThrowIfEquals.
                        minionBodyPrefab = BodyCatalog.FindBodyPrefab("EngiTurretBody"),
                        minionSkin = ThrowIfNull(0, "There is no skin with the name \"MadVetEngiTurretSkinDef\" for body \"EngiTurretBody\"", SkinCatalog.FindSkinsForBody(ThrowIfEquals(0, "Body \"EngiTurretBody\" doesn't exist", BodyCatalog.FindBodyIndex("EngiTurretBody"), BodyIndex.None)).FirstOrDefault(s => s.name == "MadVetEngiTurretSkinDef"))
                    },
                    new SkinDefParams.MinionSkinReplacement
                    {
                        minionBodyPrefab = BodyCatalog.FindBodyPrefab("EngiWalkerTurretBody"),
                        minionSkin = ThrowIfNull(1, "There is no skin with the name \"MadVetEngiTurretWalkerSkinDef\" for body \"EngiWalkerTurretBody\"", SkinCatalog.FindSkinsForBody(ThrowIfEquals(1, "Body \"EngiWalkerTurretBody\" doesn't exist", BodyCatalog.FindBodyIndex("EngiWalkerTurretBody"), BodyIndex.None)).FirstOrDefault(s => s.name == "MadVetEngiTurretWalkerSkinDef"))
                    }
                });
                TryCatchThrow("Projectile Ghost Replacements", () => skinParams.projectileGhostReplacements = Array.Empty<SkinDefParams.ProjectileGhostReplacement>());

                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = skin;
            }
            catch (FieldException ex)
            {
                if (ex.InnerException is ElementException innerException)
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {ex.Message}, element: {innerException.Index}");
                    InstanceLogger.LogWarning(innerException.Message);
                    InstanceLogger.LogError(ex.InnerException);
                }
                else
                {
                    InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\"");
                    InstanceLogger.LogWarning($"Field causing issue: {ex.Message}");
                    InstanceLogger.LogError(ex.InnerException);
                }
            }
            catch (Exception ex)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinDefName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(ex);
            }
        }



        /// <summary>
        /// Returns the enum value unchanged unless it equals the sentinel, in which case
        /// ElementException is thrown. The index argument is the element position used for logging,
        /// not part of the comparison.
        /// </summary>
        private static T ThrowIfEquals<T>(int index, string message, T value, T expected) where T : Enum
        {
            if (value.Equals(expected))
            {
                throw new ElementException(index, message);
            }

            return value;
        }

        /// <summary>
        /// Returns array[elementIndex] when it exists. A null array, or a length not greater than
        /// elementIndex, throws instead; for example, length 0 with elementIndex 0 fails because 0
        /// &lt;= 0.
        /// </summary>
        private static T ThrowIfOutOfBounds<T>(int index, string message, T[] array, int elementIndex) where T : class
        {
            if (array == null || array.Length <= elementIndex)
            {
                throw new ElementException(index, message);
            }

            return array[elementIndex];
        }

        /// <summary>
        /// Passes a non-null value through, so it can be used inline inside object initializers. A
        /// null value raises ElementException carrying the caller's element index.
        /// </summary>
        private static T ThrowIfNull<T>(int index, string message, T value) where T : class
        {
            if (value == null)
            {
                throw new ElementException(index, message);
            }

            return value;
        }

        /// <summary>
        /// Runs the assignment and turns any exception into a FieldException labelled with the
        /// field name, keeping the original as InnerException. A null action does nothing.
        /// </summary>
        private static void TryCatchThrow(string message, Action action)
        {
            try
            {
                action?.Invoke();
            }
            catch (Exception ex)
            {
                throw new FieldException(message, ex);
            }
        }

        /// <summary>
        /// Adds a component of type T only when the object exists and has none yet, so calling it
        /// twice never adds a duplicate.
        /// </summary>
        private static void TryAddComponent<T>(GameObject obj) where T : Component
        {
            if (obj && !(obj.GetComponent<T>() is T component))
            {
                obj.AddComponent<T>();
            }
        }

        /// <summary>
        /// Searches the object itself and its active descendants in hierarchy order, returning the
        /// first whose name begins with withName. Prefix matching means a search for "Gun" would
        /// also match "GunBarrel". Returns null when nothing matches.
        /// </summary>
        private static GameObject GetChildGameObject(GameObject fromGameObject, string withName)
        {
            foreach (Transform transform in fromGameObject.GetComponentsInChildren<Transform>())
            {
                if (transform.name.StartsWith(withName))
                {
                    return transform.gameObject;
                }
            }
            return null;
        }



        /// <summary>
        /// Marks which skin field failed. The message is the field label, and the inner exception
        /// is the error raised while assigning it.
        /// </summary>
        private class FieldException : Exception
        {
            public FieldException(string message, Exception innerException) : base(message, innerException)
            {
            }
        }

        /// <summary>
        /// Raised by the ThrowIf helpers for one array element; Index is that element's position in
        /// the array being built.
        /// </summary>
        private class ElementException : Exception
        {
            public int Index
            {
                get;
            }

            public ElementException(int index, string message) : base(message)
            {
                Index = index;
            }
        }
    }
}
