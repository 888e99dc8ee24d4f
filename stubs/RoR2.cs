// Stand-in for Risk of Rain 2, the game that hosts the plug-in: a plain stand-in with the members that the
// plug-in and the example call, and the game's own ways to set its bodies and load a language's strings.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public class ResourceAvailability
    {
        private bool available;
        private Action onAvailable;

        public void CallWhenAvailable(Action callback)
        {
            if (available)
            {
                callback();
                return;
            }
            onAvailable += callback;
        }

        public void MakeAvailable()
        {
            if (available)
            {
                return;
            }
            available = true;
            onAvailable?.Invoke();
            onAvailable = null;
        }
    }

    public static class BodyCatalog
    {
        public static ResourceAvailability availability = new ResourceAvailability();
        public static SkinDef[][] skins = Array.Empty<SkinDef[]>();
        private static GameObject[] bodyPrefabs = Array.Empty<GameObject>();

        // The game's own way to fill the catalog: each body's skins are those of its model's ModelSkinController.
        public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
        {
            bodyPrefabs = newBodyPrefabs;
            skins = bodyPrefabs.Select(prefab => prefab.GetComponent<ModelLocator>()?.modelTransform.gameObject.GetComponent<ModelSkinController>()?.skins ?? Array.Empty<SkinDef>()).ToArray();
        }

        public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);

        public static BodyIndex FindBodyIndex(GameObject bodyObject) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyObject);
    }

    public class SkinDef : ScriptableObject
    {
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public SkinDef[] baseSkins;
        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;
        public MeshReplacement[] meshReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        internal MeshReplacement[] runtimeMeshReplacements;

        // As the game's, a skin bakes itself from its fields as it wakes: its base skins' meshes, then its own.
        private void Awake()
        {
            runtimeMeshReplacements = baseSkins.SelectMany(baseSkin => baseSkin.meshReplacements).Concat(meshReplacements).ToArray();
        }

        /// <summary>
        /// Empty in this stub; the game's struct names an object and whether to activate it.
        /// </summary>
        public struct GameObjectActivation
        {
        }

        public struct MeshReplacement
        {
            public Renderer renderer;
            public Mesh mesh;
        }

        public struct MinionSkinReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }
    }

    public class CharacterModel : MonoBehaviour
    {
        /// <summary>
        /// Empty in this stub; the game's RendererInfo carries a renderer and its default material.
        /// </summary>
        public struct RendererInfo
        {
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform;
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins;
    }

    public class UnlockableDef : ScriptableObject
    {
    }

    public class Language
    {
        public readonly string name;
        private Dictionary<string, string> stringsByToken = new Dictionary<string, string>();

        public Language(string name)
        {
            this.name = name;
        }

        // The game (re)loads a language's strings from its own files into a fresh table; the stand-in has none of them.
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LoadStrings()
        {
            stringsByToken = new Dictionary<string, string>();
        }

        public void SetStringByToken(string token, string localizedString)
        {
            stringsByToken[token] = localizedString;
        }

        // As the game, answers the token itself when the language has no string for it.
        public string GetLocalizedStringByToken(string token) => stringsByToken.TryGetValue(token, out string localizedString) ? localizedString : token;
    }
}
