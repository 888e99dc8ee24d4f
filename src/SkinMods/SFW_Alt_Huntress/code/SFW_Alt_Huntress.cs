/*
 * Adds alternate Huntress skins to the game's body catalog, using icons and meshes packed in an
 * embedded asset bundle, and overrides one skin name string. Awake binds a config entry, loads the
 * bundle into a static field, defers BodyCatalogInit until the body catalog is available, and
 * hooks Language.LoadStrings. BodyCatalogInit uses the config value to choose two of the four skin
 * builders, and it swaps SkinDef.Awake for an empty method while they run. Each builder finds the
 * Huntress model and builds a SkinDef over the model's renderers. It then appends the skin to the
 * model's skin controller and writes the grown array back into BodyCatalog.skins.
 */
using BepInEx;
using RoR2;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using MonoMod.RuntimeDetour;
using MonoMod.Cil;
using Mono.Cecil.Cil;
using Path = System.IO.Path;
using Debug = UnityEngine.Debug;

namespace SFW_Alt_Huntress
{
    /// <summary>
    /// BepInEx loads this class as a plugin with this GUID, display name and version, and Unity
    /// then calls Awake on it.
    /// </summary>
    [BepInPlugin("com.alriVia.SFW_Alt_Huntress", "SFW_Alt_Huntress", "1.0.2")]
    [R2API.Utils.ManualNetworkRegistration]
    [EnigmaticThunder.Util.ManualNetworkRegistration]
    public class SFW_Alt_HuntressPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake, so static code can reach the loaded plugin instance.
        /// </summary>
        internal static SFW_Alt_HuntressPlugin Instance { get; private set; }

        /// <summary>
        /// The plugin's logger, copied in Awake so that the static skin builders can report
        /// failures.
        /// </summary>
        internal static ManualLogSource InstanceLogger { get; private set; }
        
        /// <summary>
        /// Filled once in Awake from the embedded resource. Every icon and mesh lookup below reads
        /// from it, so it must be loaded before BodyCatalogInit fires.
        /// </summary>
        private static AssetBundle assetBundle;

        /// <summary>
        /// Helmet choice read by BodyCatalogInit: 1 (the default) adds the two Eyes skins, 2 adds
        /// the two default-helmet skins, and any other value adds no skin.
        /// </summary>
        public static ConfigEntry<int> setVariation { get; set; }

        private void Awake()
        {
            // Bind creates or reads this entry under the "Set Variation" section of the plugin's
            // config file. Its value is read later, once the body catalog is ready, not here.
            setVariation = Config.Bind("Set Variation", "Set Huntress Helmet Variant", 1, "1) New Helmet / 2) Default Helmet");


            Instance = this;
            InstanceLogger = Logger;
            // The bundle ships inside the plugin assembly as a manifest resource, and the using
            // block disposes the stream once LoadFromStream returns.
            using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("SFW_Alt_Huntress.alriviasfw_alt_huntress"))
            {
                assetBundle = AssetBundle.LoadFromStream(manifestResourceStream);
            }
            // FindBodyPrefab can only resolve bodies once the body catalog is built, so skin
            // creation waits until then.
            BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
            // Sets up a MonoMod detour around Language.LoadStrings. Apply turns it on now, and
            // nothing here undoes it, so it stays active for the rest of the session.
            new Hook(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings)).Apply();

            ReplaceShaders();
        }
        private static void ReplaceShaders()
        {
        }
        /// <summary>
        /// Loads a material from the bundle and replaces its shader with one looked up by name
        /// among the shaders the game has loaded. Shader.Find returns null when no loaded shader
        /// has that name.
        /// </summary>
        private static Material LoadMaterialWithReplacedShader(string materialPath, string shaderName)
        {
            Material material = assetBundle.LoadAsset<Material>(materialPath);
            material.shader = UnityEngine.Shader.Find(shaderName);
            return material;
        }
        /// <summary>
        /// Detour body for Language.LoadStrings; it receives the original method and the Language
        /// being loaded.
        /// </summary>
        private static void LanguageLoadStrings(Action<Language> orig, Language self)
        {
            // The original runs first, so the game's strings are in place before the token below
            // is written over them.
            orig(self);
            // Language names are compared in lower case, so "EN" and "en" both take the English
            // branch.
            switch (self.name.ToLower())
            {
                case "en":
                    self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_SFW_NAME", "Bounty Hunter");
                    self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_SFW_NAME", "Ice Strider");
                    self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_SFW_NAME", "Bounty Hunter");
                    self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_SFW_NAME", "Ice Strider");
                    break;
                // Every language other than English gets the "Bounty Hunter" text for this token.
                default:
                    self.SetStringByToken("ALRIVIA_SKIN_HUNTRESSSKINDEF_SFW_NAME", "Bounty Hunter");
                    break;
            }
        }
        /// <summary>
        /// Detour body for SkinDef.Awake. It never calls orig, so a SkinDef's own Awake logic is
        /// skipped for as long as the hook is applied.
        /// </summary>
        private static void Nothing(Action<SkinDef> orig, SkinDef self)
        {

        }
        /// <summary>
        /// Runs through CallWhenAvailable. ScriptableObject.CreateInstance invokes Awake on each
        /// new SkinDef, so applying the hook first means the builders' SkinDefs skip their Awake.
        /// Undo then restores normal Awake for every SkinDef created afterward.
        /// </summary>
        private static void BodyCatalogInit()
        {
            Hook SkinDefAwakeHook = new Hook(typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic), new Action<Action<SkinDef>, SkinDef>(Nothing));
            SkinDefAwakeHook.Apply();
            // The builders catch their own exceptions, so control always reaches the Undo below
            // even when a skin fails.
            if (setVariation.Value == 2)
            {
                AddHuntressBodyHuntressSkinDefSFWSkin();
                AddHuntressBodyHuntressSkinDefMonsoonSFWSkin();
            }
            // Both checks run, but any one value can match only one of them.
            if (setVariation.Value == 1)
            {
                AddHuntressBodyHuntressEyesSkinDefSFWSkin();
                AddHuntressBodyHuntressEyesSkinDefMonsoonSFWSkin();
            }
            SkinDefAwakeHook.Undo();
        }
        /// <summary>
        /// Builds the default-helmet skin on top of the controller's first skin and appends it. All
        /// four builders share this shape and differ only in skin name, icon, body mesh and base
        /// skins.
        /// </summary>
        private static void AddHuntressBodyHuntressSkinDefSFWSkin()
        {
            string bodyName = "HuntressBody";
            string skinName = "HuntressSkinDef SFW";
            try
            {
                // Returns null when no body has this name; the next line then throws and control
                // lands in the catch below.
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                // The model object holds the skin controller and the renderers, and it becomes the
                // skin's rootObject.
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = model.GetComponent<ModelSkinController>();
                // Passing true includes inactive renderers, so the indices used below count every
                // renderer in hierarchy order, not only the visible ones.
                Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();

                newSkin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\SFW_Alt_Huntress\\Icons\\HuntressSkinDef SFWIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Bounty Hunter";
                newSkin.rootObject = model;

                // The only base skin is the one in slot 0 of the controller.
                newSkin.baseSkins = new SkinDef[] {
                skinController.skins[0]
            };

                newSkin.unlockableDef = null;

                // Empty arrays here mean the skin toggles no objects and sets no renderer infos.
                newSkin.gameObjectActivations = System.Array.Empty<SkinDef.GameObjectActivation>();

                newSkin.rendererInfos = System.Array.Empty<CharacterModel.RendererInfo>();

                // Three replacements chosen by renderer index: the new body mesh on renderer 10,
                // an entry with no mesh on renderer 11, and the new bow mesh on renderer 1. A
                // model with fewer than 12 renderers makes the indexing throw, and the skin is not
                // added.
                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SFW_Alt_Huntress\\Meshes\\HuntressMeshDefaultNormal.mesh"),
                    renderer = renderers[10]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = null,
                    renderer = renderers[11]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SFW_Alt_Huntress\\Meshes\\BowNewMesh.mesh"),
                    renderer = renderers[1]
                }
                };
                newSkin.minionSkinReplacements = System.Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = System.Array.Empty<SkinDef.ProjectileGhostReplacement>();

                // Array.Resize allocates an array one slot longer, copies the old entries and
                // stores it back through ref into the controller's field. For example, 2 skins
                // become 3, and the new skin goes in at index 2.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = newSkin;

                // BodyCatalog.skins still refers to the array from before the resize, so the new
                // array is stored under this body's index for the catalog to see the added skin.
                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (Exception e)
            {
                // Any failure above, such as a missing prefab or a short skins or renderers array,
                // ends here. The skin is then not added, and the next builder still runs.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }

        /// <summary>
        /// Same build as the first builder, but its base skins are slots 0 and 1, so the controller
        /// needs at least two existing skins or the method throws into its catch.
        /// </summary>
        private static void AddHuntressBodyHuntressSkinDefMonsoonSFWSkin()
        {
            string bodyName = "HuntressBody";
            string skinName = "HuntressSkinDefMonsoon SFW";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = model.GetComponent<ModelSkinController>();
                Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();

                newSkin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\SFW_Alt_Huntress\\Icons\\HuntressSkinDefMonsoon SFWIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Ice Strider";
                newSkin.rootObject = model;

                // The builder that runs before this one appends at the end, so slots 0 and 1 still
                // hold the controller's original skins.
                newSkin.baseSkins = new SkinDef[] {
                skinController.skins[0],
                skinController.skins[1]
            };

                newSkin.unlockableDef = null;

                newSkin.gameObjectActivations = System.Array.Empty<SkinDef.GameObjectActivation>();

                newSkin.rendererInfos = System.Array.Empty<CharacterModel.RendererInfo>();

                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SFW_Alt_Huntress\\Meshes\\HuntressMeshDefaultNormal.mesh"),
                    renderer = renderers[10]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = null,
                    renderer = renderers[11]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SFW_Alt_Huntress\\Meshes\\BowNewMesh.mesh"),
                    renderer = renderers[1]
                }
                };
                newSkin.minionSkinReplacements = System.Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = System.Array.Empty<SkinDef.ProjectileGhostReplacement>();

                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = newSkin;

                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Eyes variant of the first builder: same base skin and bow mesh, but renderer 10 gets the
        /// Eyes body mesh.
        /// </summary>
        private static void AddHuntressBodyHuntressEyesSkinDefSFWSkin()
        {
            string bodyName = "HuntressBody";
            string skinName = "HuntressEyesSkinDef SFW";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = model.GetComponent<ModelSkinController>();
                Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();

                newSkin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\SFW_Alt_Huntress\\Icons\\HuntressEyesSkinDef SFWIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Bounty Hunter";
                newSkin.rootObject = model;

                newSkin.baseSkins = new SkinDef[] {
                skinController.skins[0]
                };


                newSkin.unlockableDef = null;

                newSkin.gameObjectActivations = System.Array.Empty<SkinDef.GameObjectActivation>();

                newSkin.rendererInfos = System.Array.Empty<CharacterModel.RendererInfo>();

                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SFW_Alt_Huntress\\Meshes\\HuntressMeshEyesNormal.mesh"),
                    renderer = renderers[10]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = null,
                    renderer = renderers[11]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SFW_Alt_Huntress\\Meshes\\BowNewMesh.mesh"),
                    renderer = renderers[1]
                }
                };
                newSkin.minionSkinReplacements = System.Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = System.Array.Empty<SkinDef.ProjectileGhostReplacement>();

                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = newSkin;

                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (Exception e)
            {
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
        /// <summary>
        /// Eyes variant of the Monsoon builder, layered on slots 0 and 1.
        /// </summary>
        private static void AddHuntressBodyHuntressEyesSkinDefMonsoonSFWSkin()
        {
            string bodyName = "HuntressBody";
            string skinName = "HuntressEyesSkinDefMonsoon SFW";
            try
            {
                GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
                ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
                GameObject model = modelLocator.modelTransform.gameObject;
                ModelSkinController skinController = model.GetComponent<ModelSkinController>();
                Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
                SkinDef newSkin = ScriptableObject.CreateInstance<SkinDef>();

                newSkin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\SFW_Alt_Huntress\\Icons\\HuntressEyesSkinDefMonsoon SFWIcon.png");
                newSkin.name = skinName;
                newSkin.nameToken = "Ice Strider";
                newSkin.rootObject = model;

                newSkin.baseSkins = new SkinDef[] {
                skinController.skins[0],
                skinController.skins[1]
            };

                newSkin.unlockableDef = null;

                newSkin.gameObjectActivations = System.Array.Empty<SkinDef.GameObjectActivation>();

                newSkin.rendererInfos = System.Array.Empty<CharacterModel.RendererInfo>();

                newSkin.meshReplacements = new SkinDef.MeshReplacement[]
                {
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SFW_Alt_Huntress\\Meshes\\HuntressMeshEyesNormal.mesh"),
                    renderer = renderers[10]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = null,
                    renderer = renderers[11]
                },
                new SkinDef.MeshReplacement
                {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\SFW_Alt_Huntress\\Meshes\\BowNewMesh.mesh"),
                    renderer = renderers[1]
                }
                };
                newSkin.minionSkinReplacements = System.Array.Empty<SkinDef.MinionSkinReplacement>();
                newSkin.projectileGhostReplacements = System.Array.Empty<SkinDef.ProjectileGhostReplacement>();

                // The Eyes builder before this one has already added a slot. A controller that
                // started with 2 skins therefore grows from 3 to 4 here, and the new skin lands at
                // index 3.
                Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
                skinController.skins[skinController.skins.Length - 1] = newSkin;

                BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
            }
            catch (Exception e)
            {
                // The warning names the skin and the body, and the error that follows logs the
                // full exception.
                InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
                InstanceLogger.LogError(e);
            }
        }
    }
}
