// Stand-in for Risk of Rain 2's game code (RoR2): the catalogs, skin definitions and language that
// the plugin and the host example use, holding only what the host gives them.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public struct ResourceAvailability
    {
        private Action onAvailable;
        private bool available;

        // Runs the callback at once when the resource is available, else when it becomes available.
        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
            }
            else
            {
                onAvailable += callback;
            }
        }

        // For the host.
        public void MakeAvailable()
        {
            available = true;
            Action callbacks = onAvailable;
            onAvailable = null;
            callbacks?.Invoke();
        }
    }

    public static class BodyCatalog
    {
        // The host sets it back to default for a new game.
        public static ResourceAvailability availability;

        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        // For the host.
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs) => bodyPrefabs = newBodyPrefabs;

        public static BodyIndex FindBodyIndex(string bodyName) => (BodyIndex)Array.FindIndex(bodyPrefabs, prefab => prefab.name == bodyName);

        public static GameObject FindBodyPrefab(string bodyName) => GetBodyPrefab(FindBodyIndex(bodyName));

        internal static GameObject GetBodyPrefab(BodyIndex bodyIndex) => bodyIndex == BodyIndex.None ? null : bodyPrefabs[(int)bodyIndex];
    }

    public static class SkinCatalog
    {
        // The skins of the body's model as they stand now.
        public static SkinDef[] FindSkinsForBody(BodyIndex bodyIndex) =>
            BodyCatalog.GetBodyPrefab(bodyIndex)?.GetComponent<ModelLocator>()?.modelTransform?.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>();
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public Renderer renderer;
        }

        public struct LightInfo { }
    }

    public class UnlockableDef : ScriptableObject { }

    public class SkinDef : ScriptableObject
    {
        public SkinDefParams skinDefParams;
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public UnlockableDef unlockableDef;
    }

    public class SkinDefParams : ScriptableObject
    {
        public GameObjectActivation[] gameObjectActivations;
        public CharacterModel.RendererInfo[] rendererInfos;
        public MeshReplacement[] meshReplacements;
        public CharacterModel.LightInfo[] lightReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;

        public struct GameObjectActivation { }

        public struct MeshReplacement
        {
            public Mesh mesh;
            public Renderer renderer;
        }

        public struct MinionSkinReplacement
        {
            public GameObject minionBodyPrefab;
            public SkinDef minionSkin;
        }

        public struct ProjectileGhostReplacement { }
    }

    public class Language
    {
        private readonly Dictionary<string, string> ownStrings;
        private readonly Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        // For the host: a language with its own strings, loaded by LoadStrings.
        public Language(Dictionary<string, string> ownStrings)
        {
            this.ownStrings = ownStrings;
        }

        public void LoadStrings()
        {
            foreach (KeyValuePair<string, string> pair in ownStrings)
            {
                stringsByToken[pair.Key] = pair.Value;
            }
        }

        public void SetStringByToken(string token, string value) => stringsByToken[token] = value;

        // For the host: a token without a string reads as itself.
        public string GetLocalizedStringByToken(string token) => stringsByToken.TryGetValue(token, out string value) ? value : token;
    }
}

namespace RoR2.ContentManagement
{
    // The plugin names this namespace and uses nothing in it; a namespace exists only through a type.
    internal static class ContentManager { }
}
