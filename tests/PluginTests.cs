// The plug-in, loaded as the example's host part loads it: once for the whole run.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using SFW_Alt_Huntress;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit builds this once for all of PluginTests, so the plug-in loads once and every test shares
/// its static state, the catalog and the current directory.
/// </summary>
public class Game
{
    /// <summary>
    /// As a field initializer, this body is made before the constructor's body runs, that is,
    /// before the directory switch and the plug-in load.
    /// </summary>
    public readonly GameObject huntressBody = Host.MakeHuntressBody();
    public readonly SkinDef[] catalogSkins;

    public Game()
    {
        // In a fresh empty directory no config file exists, so each Bind takes its default and
        // writes the plug-in's .cfg under BepInEx/config here, which the config test then reads.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory().FullName);
        Host.LoadPlugin();
        // StartGame fills the catalog and then calls MakeAvailable, which runs every callback
        // queued on BodyCatalog.availability, so the skins read next are those left after the
        // callbacks.
        Host.StartGame(huntressBody);
        catalogSkins = BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(huntressBody)];
    }
}

public class PluginTests : IClassFixture<Game>
{
    private readonly Game game;

    public PluginTests(Game game)
    {
        this.game = game;
    }

    // Runs the plug-in's BodyCatalogInit again, on a catalog of the given bodies, with the given variant.
    private static void RunBodyCatalogInit(int variant, params GameObject[] bodyPrefabs)
    {
        // This replaces the whole catalog, while the fixture's catalogSkins array was read earlier
        // and keeps its own skins.
        BodyCatalog.SetBodyPrefabs(bodyPrefabs);
        SFW_Alt_HuntressPlugin.setVariation.Value = variant;
        typeof(SFW_Alt_HuntressPlugin).GetMethod("BodyCatalogInit", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        // The default is put back so later tests, such as LoadBindsTheVariantInTheConfigFile, see
        // variant 1.
        SFW_Alt_HuntressPlugin.setVariation.Value = 1;
    }

    private static void AssertSkins(GameObject body, SkinDef[] catalogSkins, string skinDef, string bodyMesh)
    {
        GameObject model = body.GetComponent<ModelLocator>().modelTransform.gameObject;
        // MakeHuntressBody gives the model no renderer of its own, so renderers[i] is the child
        // named "Renderer i"; for example, renderers[10] is Renderer 10.
        Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);
        SkinDef[] skins = model.GetComponent<ModelSkinController>().skins;
        // The check is for the same instance, not equal contents: the catalog must hold the very
        // array now on the model's ModelSkinController.
        Assert.Same(skins, catalogSkins);
        Assert.Equal(new[] { "skinHuntressDefault", "skinHuntressAlt", skinDef + " SFW", skinDef + "Monsoon SFW" }, skins.Select(skin => skin.name));
        Assert.Equal(new[] { "Bounty Hunter", "Ice Strider" }, skins.Skip(2).Select(skin => skin.nameToken));
        Assert.Equal(new[] { skins[0] }, skins[2].baseSkins);
        Assert.Equal(new[] { skins[0], skins[1] }, skins[3].baseSkins);
        foreach (SkinDef skin in skins.Skip(2))
        {
            Assert.Same(model, skin.rootObject);
            Assert.Equal(skin.name + "Icon", skin.icon.name);
            // Each added skin replaces these three renderers in this order, and mesh?.name turns a
            // replacement with no mesh into null, as expected for renderer 11.
            Assert.Equal(new[] { (renderers[10], bodyMesh), (renderers[11], null), (renderers[1], "BowNewMesh") }, skin.meshReplacements.Select(replacement => (replacement.renderer, replacement.mesh?.name)));
        }
    }

    [Fact]
    public void LoadBindsTheVariantInTheConfigFile()
    {
        string config = File.ReadAllText("BepInEx/config/com.alriVia.SFW_Alt_Huntress.cfg");
        // This is the text ConfigFile.Bind writes: the section header, a blank line, then the
        // description line and the key line.
        Assert.Contains("[Set Variation]\n\n## 1) New Helmet / 2) Default Helmet\nSet Huntress Helmet Variant = 1\n", config);
        Assert.Equal(1, SFW_Alt_HuntressPlugin.setVariation.Value);
    }

    [Fact]
    public void NewHelmetSkinsJoinHuntressBodyOnceTheCatalogIsAvailable()
    {
        AssertSkins(game.huntressBody, game.catalogSkins, "HuntressEyesSkinDef", "HuntressMeshEyesNormal");
        // The plug-in undid its SkinDef.Awake hook: a new SkinDef bakes again, and fails with its arrays unset.
        Assert.IsType<ArgumentNullException>(Assert.Throws<TargetInvocationException>(() => ScriptableObject.CreateInstance<SkinDef>()).InnerException);
    }

    [Fact]
    public void VariantTwoAddsTheDefaultHelmetSkins()
    {
        // The test uses a new body of its own, so the fixture's body keeps the skins of the single
        // plug-in load.
        GameObject body = Host.MakeHuntressBody();
        RunBodyCatalogInit(2, body);
        AssertSkins(body, BodyCatalog.skins[0], "HuntressSkinDef", "HuntressMeshDefaultNormal");
    }

    [Fact]
    public void AnotherVariantAddsNoSkin()
    {
        RunBodyCatalogInit(3, Host.MakeHuntressBody());
        Assert.Equal(2, BodyCatalog.skins[0].Length);
    }

    [Fact]
    public void ASkinThatCantBeBuiltIsLoggedNotThrown()
    {
        TextWriter stdout = Console.Out;
        StringWriter console = new StringWriter();
        // ManualLogSource writes to Console, so redirecting Console.Out captures the plug-in's log
        // lines.
        Console.SetOut(console);
        // With no body prefab at all, FindBodyPrefab answers null for any name.
        RunBodyCatalogInit(1);
        Console.SetOut(stdout);
        foreach (string skin in new[] { "HuntressEyesSkinDef SFW", "HuntressEyesSkinDefMonsoon SFW" })
        {
            Assert.Contains($"[Warning:SFW_Alt_Huntress] Failed to add \"{skin}\" skin to \"HuntressBody\"\n[Error:SFW_Alt_Huntress] System.NullReferenceException", console.ToString());
        }
    }

    [Theory]
    [InlineData("en", "Ice Strider")]
    [InlineData("fr", "Bounty Hunter")]
    public void SkinNameStringFollowsTheLanguage(string language, string skinName)
    {
        // The stub's LoadStrings leaves an empty table, and an absent token comes back as itself,
        // so a real name here means the string reached the table after LoadStrings replaced it.
        Assert.Equal(skinName, Host.LoadLanguage(language).GetLocalizedStringByToken(Host.SkinNameToken));
    }

    [Fact]
    public void PluginCarriesTheNetworkRegistrationMarkers()
    {
        Assert.True(typeof(SFW_Alt_HuntressPlugin).IsDefined(typeof(R2API.Utils.ManualNetworkRegistrationAttribute)));
        Assert.True(typeof(SFW_Alt_HuntressPlugin).IsDefined(typeof(EnigmaticThunder.Util.ManualNetworkRegistrationAttribute)));
    }
}
