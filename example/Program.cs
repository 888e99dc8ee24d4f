// Does the hosts' part, with no host here: BepInEx loads the plug-in, then the game sets up HuntressBody and its
// catalog, and loads one language (the first argument, "en" when none). Prints HuntressBody's skins and the
// plug-in's skin name string. The game's folder is the current directory.
using System;
using System.Linq;
using BepInEx.Bootstrap;
using RoR2;
using SFW_Alt_Huntress;
using UnityEngine;

public static class Host
{
    public const string SkinNameToken = "ALRIVIA_SKIN_HUNTRESSSKINDEF_SFW_NAME";

    /// <summary>
    /// Each BepInPlugin class in the plug-in's assembly becomes a component, so its Awake runs
    /// before this returns.
    /// </summary>
    public static void LoadPlugin() => Chainloader.LoadPlugins(typeof(SFW_Alt_HuntressPlugin).Assembly);

    // HuntressBody's prefab: its model holds the game's two Huntress skins and twelve renderers (1 the bow, 10 the body).
    public static GameObject MakeHuntressBody()
    {
        GameObject model = new GameObject("mdlHuntress");
        // Twelve children made in order, and the model has no Renderer of its own, so
        // GetComponentsInChildren lists "Renderer i" at index i.
        for (int i = 0; i < 12; i++)
        {
            new GameObject("Renderer " + i).AddComponent<Renderer>().gameObject.transform.parent = model.transform;
        }
        // These skins are built with initializers, not ScriptableObject.CreateInstance, so their
        // Awake never runs and their arrays stay null. The null checks when printing rely on that.
        model.AddComponent<ModelSkinController>().skins = new[]
        {
            new SkinDef { name = "skinHuntressDefault", nameToken = "HUNTRESS_DEFAULT_SKIN_NAME" },
            new SkinDef { name = "skinHuntressAlt", nameToken = "HUNTRESS_ALT_SKIN_NAME" }
        };
        GameObject body = new GameObject("HuntressBody");
        body.AddComponent<ModelLocator>().modelTransform = model.transform;
        return body;
    }

    public static void StartGame(params GameObject[] bodyPrefabs)
    {
        // Set the bodies before availability: MakeAvailable runs every callback registered so far,
        // and those callbacks read the catalog.
        BodyCatalog.SetBodyPrefabs(bodyPrefabs);
        BodyCatalog.availability.MakeAvailable();
    }

    public static Language LoadLanguage(string name)
    {
        Language language = new Language(name);
        language.LoadStrings();
        return language;
    }

    public static void Main(string[] args)
    {
        LoadPlugin();
        GameObject huntressBody = MakeHuntressBody();
        StartGame(huntressBody);
        Console.WriteLine("HuntressBody's skins:");
        // FindBodyIndex gives -1 for a body that is not in the catalog, and indexing with that
        // would throw; huntressBody was just set.
        foreach (SkinDef skin in BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(huntressBody)])
        {
            Console.WriteLine($"  {skin.name}: name token \"{skin.nameToken}\", icon {skin.icon?.name ?? "none"}, base skins: {string.Join(", ", (skin.baseSkins ?? Array.Empty<SkinDef>()).Select(baseSkin => baseSkin.name))}");
            foreach (SkinDef.MeshReplacement replacement in skin.meshReplacements ?? Array.Empty<SkinDef.MeshReplacement>())
            {
                Console.WriteLine($"    {replacement.renderer.name} -> {replacement.mesh?.name ?? "no mesh"}");
            }
        }
        Language language = LoadLanguage(args.FirstOrDefault() ?? "en");
        // A token the language has no string for prints as the token itself.
        Console.WriteLine($"{SkinNameToken} in \"{language.name}\": {language.GetLocalizedStringByToken(SkinNameToken)}");
    }
}
