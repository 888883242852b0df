// One test a job, each through the example's scene and the engine stand-in's player loop.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class JobTests
{
    /// <summary>
    /// xUnit builds a new JobTests for each test, so every test starts from a fresh scene, which
    /// the checks below show as carbon-12 with six protons and six neutrons.
    /// </summary>
    readonly AtomScene scene = new AtomScene();

    void Run(params string[] commands)
    {
        // A command the scene cannot read returns Usage, so this makes a mistyped command fail the
        // test at once instead of silently doing nothing.
        foreach (string command in commands) Assert.NotEqual(AtomScene.Usage, scene.Run(command));
    }

    /// <summary>
    /// A kind with no bodies gives an empty list, so Count and Assert.Empty work on it, while Min
    /// and Max on it would throw.
    /// </summary>
    List<float> Distances(string kind) => scene.Census().GetValueOrDefault(kind, new List<float>());

    static Rigidbody[] Bodies() => UnityEngine.Object.FindObjectsByType<Rigidbody>(FindObjectsSortMode.None);

    /// <summary>
    /// Slider values are truncated to int before comparing, so a slider at 7.0 reads as 7.
    /// </summary>
    void AssertSliders(int p, int n) => Assert.Equal((p, n), ((int)scene.protons.value, (int)scene.neutrons.value));

    [Fact]
    public void SlidersBuildCarbon12WithTwoElectronShells()
    {
        Assert.Equal(6, Distances("Proton").Count);
        Assert.Equal(6, Distances("Neutron").Count);
        // Distances are rounded to two decimals and sorted, so the two electrons at 2.5 and the
        // four at 4.3 match whatever order the census gives.
        Assert.Equal(new[] { 2.5f, 2.5f, 4.3f, 4.3f, 4.3f, 4.3f }, Distances("Electron").Select(d => MathF.Round(d, 2)).OrderBy(d => d));
        Assert.StartsWith("Carbon-12 (stable)", scene.info.text);
    }

    [Fact]
    public void ToggleRemovesAndRestoresTheElectrons()
    {
        Run("electrons off");
        Assert.Empty(Distances("Electron"));
        Run("electrons on");
        Assert.Equal(6, Distances("Electron").Count);
    }

    [Fact]
    public void UnknownNuclideExplodesAndIsRebuilt()
    {
        // Six protons with twenty neutrons is not a known isotope: after 1 s every nucleon is
        // beyond 3 units, by 5.6 s the neutrons are gone, and by 6.6 s twenty are back within 4.
        Run("neutrons 20", "wait 1");
        Assert.Contains("No such isotope", scene.info.text);
        Assert.True(Distances("Neutron").Concat(Distances("Proton")).Min() > 3f);
        Run("wait 4.6");
        Assert.Empty(Distances("Neutron"));
        Run("wait 1");
        Assert.Equal(20, Distances("Neutron").Count);
        Assert.True(Distances("Neutron").Max() < 4f);
    }

    [Theory]
    [InlineData("Alpha", 4, 6)]
    [InlineData("Beta", 7, 7)]
    [InlineData("ElectronCapture", 5, 9)]
    [InlineData("ProtonEmission", 5, 8)]
    [InlineData("NeutronEmission", 6, 7)]
    public void DecayPickedInTheDropdownMovesTheSlidersToTheDaughter(string type, int p, int n)
    {
        // The parent is carbon-14 (6, 8); electron capture still shows the parent at 2.1 s and
        // reaches (5, 9) only after another 1.5 s.
        Run("neutrons 8", "decay " + type, "wait 2.1");
        if (type == "ElectronCapture")
        {
            AssertSliders(6, 8);
            Run("wait 1.5");
        }
        AssertSliders(p, n);
        Assert.StartsWith(type + " decay produced", scene.info.text);
    }

    [Fact]
    public void DecayWithoutItsParticlesFallsBackToTheExplosion()
    {
        // One proton and two neutrons cannot give off an alpha, so the sliders keep (1, 2) and the
        // nucleons fly past 3 units.
        Run("protons 1", "neutrons 2", "decay Alpha", "wait 2.5");
        AssertSliders(1, 2);
        Assert.True(Distances("Neutron").Min() > 3f);
    }

    [Fact]
    public void FissionSplitsTheNucleusThenRebuildsTheSameNuclide()
    {
        // 92 protons with 143 neutrons split into two or three fragments, which move beyond 3
        // units and are gone by 8.2 s, when all 235 nucleons are back.
        Run("protons 92", "neutrons 143", "decay Fission", "wait 2.1");
        Assert.InRange(Distances("FissionTarget_").Count, 2, 3);
        Run("wait 1");
        Assert.True(Distances("FissionTarget_").Min() > 3f);
        Assert.True(Distances("Proton").Concat(Distances("Neutron")).Min() > 2f);
        Run("wait 5.1");
        Assert.Empty(Distances("FissionTarget_"));
        Assert.Equal((92, 143), (Distances("Proton").Count, Distances("Neutron").Count));
        AssertSliders(92, 143);
    }

    [Fact]
    public void OnlyAShortTapOnAStableAtomRebuildsIt()
    {
        Rigidbody[] before = Bodies();
        Run("tap");
        // An empty intersection means the tap replaced every body.
        Assert.Empty(before.Intersect(Bodies()));

        before = Bodies();
        // A 15-pixel drag, a 0.3 s hold, a press over the info text's rectangle and a touch whose
        // id is 1 must each leave the same bodies.
        Run("press 640 360", "release 655 360");
        Run("press 640 360", "wait 0.3", "release 640 360");
        scene.info.screenRect = new Rect(600, 320, 80, 80);
        Run("press 640 360", "release 640 360");
        Pointer.current = new Touchscreen { primaryTouch = { touchId = { value = 1 } } };
        Run("press 640 360", "release 640 360");
        Assert.Equal(before, Bodies());

        // Carbon-14 is not stable, so here a tap must not rebuild.
        Run("neutrons 8");
        before = Bodies();
        Run("tap");
        Assert.Equal(before, Bodies());
    }

    [Fact]
    public void StableNucleusStaysWholeNearTheCentreWithElectronsOnTheirOrbits()
    {
        Rigidbody[] before = Bodies();
        for (int i = 0; i < 10; i++)
        {
            Run("wait 0.5");
            Assert.True(Distances("Proton").Concat(Distances("Neutron")).Max() < 2.5f);
            Assert.All(Distances("Electron"), d => Assert.True(MathF.Abs(d - 2.5f) < 0.01f || MathF.Abs(d - 4.3f) < 0.01f));
        }
        Assert.Equal(before, Bodies());
    }

    [Fact]
    public void DecayTypeIsDrawnFromTheBranches()
    {
        HashSet<string> drawn = new HashSet<string>();
        Run("protons 19", "neutrons 21");
        // Potassium-40 is re-selected 100 times by toggling its neutrons, and the drop-down is
        // read after each selection; only the two branches may appear.
        for (int i = 0; i < 200; i++)
        {
            Run(i % 2 == 0 ? "neutrons 20" : "neutrons 21");
            if (i % 2 == 1) drawn.Add(scene.decay.options[scene.decay.value]);
        }
        Assert.Equal(new HashSet<string> { "Beta", "ElectronCapture" }, drawn);
    }

    [Fact]
    public void UnreadableLinesGiveTheUsageAndChangeNothing()
    {
        // Each malformed line must return the usage text and leave the sliders at carbon-12.
        foreach (string line in new[] { "", "protons", "protons x", "electrons maybe", "decay Bogus", "press 1", "jump" })
            Assert.Equal(AtomScene.Usage, scene.Run(line));
        AssertSliders(6, 6);
    }
}
