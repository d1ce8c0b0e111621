/*
 * Pins the rules the jobs rely on, using the same Session host. These cover mute beating Enabled
 * off, the clamping of loaded values, how a building's category is picked, and which owner an
 * EffectList shared by two components ends up with. Values are checked through the printed sound
 * lines or through GetVolumeModifier on a ZSFX added by hand.
 */
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>The rules that the jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void MuteWinsOverEnabledOff()
    {
        using Session s = new Session("[1 - General]\nEnabled = false\n");
        // Mute forces volume 0 even though Enabled off alone would leave 1, and unmuting brings
        // back the unscaled 1.
        s.Run("build box", "key F11");
        Assert.Contains("volume 0, distance 5-40", s.Run("sounds"));
        s.Run("key F11");
        Assert.Contains("volume 1, distance 5-40", s.Run("sounds"));
    }

    [Fact]
    public void ValuesOutOfRangeAreClampedAndTheRangeNeverGoesBelowTenPercent()
    {
        using Session s = new Session("[1 - General]\nAll buildings volume = 150\n[05 - Smelter]\nHearing range = 5\n");
        // A master of 150 is saved back as 100, and a 5% range is raised to the 10% floor, so 5-40
        // becomes 0.5-4.
        Assert.Contains("All buildings volume = 100", File.ReadAllText(s.CfgPath));
        Assert.Equal("smelter(Clone) sfx: volume 1, distance 0.5-4" + System.Environment.NewLine, s.Run("build smelter Smelter"));
        // Dragging the range slider to 0 in the window stops at the same floor.
        s.Run("menu", "click Building sounds", "slide Smelter 2 50", "slide Smelter 2 0");
        Assert.Contains("distance 0.5-4", s.Run("sounds"));
    }

    [Fact]
    public void CategoryComesFromThePrefabNameThenTheFirstMatchingComponentElseOther()
    {
        using Session s = new Session("[05 - Smelter]\nVolume = 50\n[16 - Fires and torches]\nVolume = 40\n"
            + "[17 - Cooking stations]\nVolume = 20\n[18 - Other buildings]\nVolume = 10\n");
        // The prefab name smelter wins over the Fireplace component, so Smelter's 50% applies
        // rather than 40%. The box matches nothing and takes Other buildings at 10%.
        Assert.Contains("volume 0.5,", s.Run("build smelter Fireplace"));
        Assert.Contains("volume 0.1,", s.Run("build box"));

        // Fireplace comes before CookingStation in the plugin's list, whatever the order on the object.
        GameObject camp = s.Make("camp(Clone)");
        camp.AddComponent<Piece>();
        camp.AddComponent<CookingStation>();
        camp.AddComponent<Fireplace>();
        // The sound sits on a child, so its category comes from the Piece object above it.
        GameObject sound = s.Make("sfx", camp.transform);
        sound.AddComponent<AudioSource>();
        Assert.Equal(0.4f, sound.AddComponent<ZSFX>().GetVolumeModifier());
    }

    [Fact]
    public void AnEffectListOwnedAgainTakesTheNewCategory()
    {
        using Session s = new Session("[03 - Shield generator hits]\nVolume = 50\n[18 - Other buildings]\nVolume = 10\n");
        GameObject prefabs = s.Make("prefabs");
        // The template sits under an inactive parent, so it is not active in the scene, and only
        // the copies made by list.Create are checked.
        prefabs.SetActive(false);
        GameObject hit = s.Make("hit", prefabs.transform);
        hit.AddComponent<AudioSource>();
        hit.AddComponent<ZSFX>();

        // The smelter owns the list on Awake, the shield generator again on Start.
        GameObject building = s.Make("furnace(Clone)");
        building.AddComponent<Piece>();
        EffectList list = building.AddComponent<Smelter>().m_produceEffects;
        list.m_effectPrefabs = new[] { new EffectList.EffectData { m_prefab = hit } };
        // The same EffectList object is handed to the ShieldGenerator, so both components refer to
        // one list.
        building.AddComponent<ShieldGenerator>().m_shieldHitEffects = list;
        s.Run("sounds");

        // A copy made from the list carries the hits' 50%, which shows that the later owner's
        // category applies.
        Assert.Equal(0.5f, list.Create(building.transform)[0].GetComponent<ZSFX>().GetVolumeModifier());
        Assert.DoesNotContain("Error", s.Output);
    }
}
