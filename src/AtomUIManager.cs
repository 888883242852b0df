/*
 * Turns the proton and neutron sliders into a nucleus for the atom by looking the pair up in a
 * small table of nuclides. Start fills the decay dropdown, hooks up the sliders and the electron
 * toggle, and runs one lookup. Each lookup sets the state to Critical for a missing pair and to
 * Stable or Unstable otherwise, draws a decay for unstable nuclides, writes the info text and
 * calls AtomManager.UpdateModel. The dropdown's index serves as the DecayType value in both
 * directions.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using DecayType = AtomManager.DecayType;

public class AtomUIManager : MonoBehaviour
{
    public enum NucleusState { Stable, Unstable, Critical }

    [Header("References")]
    public AtomManager atomManager;
    public Slider protonSlider;
    public Slider neutronSlider;
    public Toggle electronToggle;
    public Dropdown decayDropdown;
    public Text infoText;

    /// <summary>
    /// Only OnSlidersChanged writes this; the toggle listener passes it on, so a toggle reuses the
    /// state left by the last slider change.
    /// </summary>
    private NucleusState currentState;

    // Half-lives, natural abundances (percent) and decay branches (fractions) of the nuclides the model knows.
    private static readonly IsotopeData[] isotopes =
    {
        Isotope(1, 0, "Hydrogen-1", "Stable", 99.9885f, "Protium: a single proton, the most common atom in the universe."),
        Isotope(1, 1, "Hydrogen-2", "Stable", 0.0115f, "Deuterium, heavy hydrogen, used in heavy water."),
        Isotope(1, 2, "Hydrogen-3", "12.32 years", 0f, "Tritium, made by cosmic rays; it beta-decays to helium-3.", (DecayType.Beta, 1f)),
        Isotope(2, 1, "Helium-3", "Stable", 0.000134f, "A rare light helium, left by the decay of tritium."),
        Isotope(2, 2, "Helium-4", "Stable", 99.999866f, "The alpha particle: a tightly bound, doubly magic nucleus."),
        Isotope(2, 3, "Helium-5", "7.6e-22 s", 0f, "Unbound: it throws off a neutron at once, leaving helium-4.", (DecayType.NeutronEmission, 1f)),
        Isotope(3, 2, "Lithium-5", "3.7e-22 s", 0f, "Unbound: it throws off a proton at once, leaving helium-4.", (DecayType.ProtonEmission, 1f)),
        Isotope(3, 3, "Lithium-6", "Stable", 7.59f, "Used to breed tritium in fusion research."),
        Isotope(3, 4, "Lithium-7", "Stable", 92.41f, "The common lithium of batteries and stars."),
        Isotope(4, 3, "Beryllium-7", "53.22 days", 0f, "Made by cosmic rays; it captures an electron to become lithium-7.", (DecayType.ElectronCapture, 1f)),
        Isotope(4, 5, "Beryllium-9", "Stable", 100f, "The only stable beryllium; a neutron source under alpha bombardment."),
        Isotope(6, 6, "Carbon-12", "Stable", 98.93f, "The basis of life and of the atomic mass unit."),
        Isotope(6, 7, "Carbon-13", "Stable", 1.07f, "Used in NMR spectroscopy and as a tracer."),
        Isotope(6, 8, "Carbon-14", "5,730 years", 0f, "Radiocarbon, used to date once-living matter; it beta-decays to nitrogen-14.", (DecayType.Beta, 1f)),
        Isotope(7, 7, "Nitrogen-14", "Stable", 99.636f, "Most of the air we breathe."),
        Isotope(8, 8, "Oxygen-16", "Stable", 99.757f, "A doubly magic nucleus, made in massive stars."),
        Isotope(18, 22, "Argon-40", "Stable", 99.6035f, "Made in rocks by the decay of potassium-40."),
        Isotope(19, 21, "Potassium-40", "1.248e9 years", 0.0117f, "The main natural radioactivity in the human body.", (DecayType.Beta, 0.893f), (DecayType.ElectronCapture, 0.107f)),
        Isotope(20, 20, "Calcium-40", "Stable", 96.941f, "The heaviest stable nucleus with equal protons and neutrons."),
        Isotope(26, 30, "Iron-56", "Stable", 91.754f, "Among the most tightly bound nuclei; the end of fusion in stars."),
        Isotope(82, 124, "Lead-206", "Stable", 24.1f, "The end of the uranium-238 decay chain."),
        Isotope(84, 126, "Polonium-210", "138.376 days", 0f, "A fierce alpha emitter, found by Marie Curie.", (DecayType.Alpha, 1f)),
        Isotope(90, 144, "Thorium-234", "24.1 days", 0f, "The first daughter of uranium-238; it beta-decays to protactinium-234.", (DecayType.Beta, 1f)),
        Isotope(92, 143, "Uranium-235", "7.04e8 years", 0.72f, "The fissile fuel of nuclear reactors.", (DecayType.Alpha, 1f), (DecayType.Fission, 7e-11f)),
        Isotope(92, 146, "Uranium-238", "4.468e9 years", 99.2742f, "The most common uranium; the head of a long decay chain.", (DecayType.Alpha, 1f)),
        Isotope(98, 154, "Californium-252", "2.645 years", 0f, "A strong neutron source through spontaneous fission.", (DecayType.Alpha, 0.969f), (DecayType.Fission, 0.031f)),
    };

    /// <summary>
    /// A nuclide with no decay options is stable. Potassium-40's branches of 0.893 and 0.107 add up
    /// to 1, so DrawDecay's running sum reaches 1 on the last branch.
    /// </summary>
    static IsotopeData Isotope(int p, int n, string name, string halfLife, float abundance, string description, params (DecayType, float)[] decays)
    {
        IsotopeData data = new IsotopeData { protons = p, neutrons = n, isotopeName = name, isStable = decays.Length == 0, halfLife = halfLife, abundance = abundance, description = description };
        data.decayOptions.AddRange(decays);
        return data;
    }

    void Start()
    {
        if (atomManager == null)
        {
            // AtomScene leaves this field unset, so the first AtomManager found in the scene is
            // used.
            atomManager = FindAnyObjectByType<AtomManager>();
        }

        decayDropdown.ClearOptions();
        // Enum.GetNames lists names in order of their values, so an option's index equals its
        // DecayType value only if the enum's values run 0, 1, 2 and so on with no gaps; every cast
        // between index and DecayType depends on this.
        decayDropdown.AddOptions(new List<string>(System.Enum.GetNames(typeof(DecayType))));

        // Both listeners ignore the new value and re-read both sliders, so moving either slider
        // runs the same lookup.
        protonSlider.onValueChanged.AddListener(v => OnSlidersChanged());
        neutronSlider.onValueChanged.AddListener(v => OnSlidersChanged());
        // The toggle only re-sends the current sliders, state and dropdown choice; it draws no new
        // decay and leaves the text alone.
        electronToggle.onValueChanged.AddListener(isOn => atomManager.SetShowElectrons(isOn, (int)protonSlider.value, (int)neutronSlider.value, currentState, GetCurrentDecayType()));

        OnSlidersChanged();
    }

    void OnSlidersChanged()
    {
        int p = (int)protonSlider.value, n = (int)neutronSlider.value;
        IsotopeData isotope = System.Array.Find(isotopes, i => i.protons == p && i.neutrons == n);
        // Explosion stays for pairs missing from the table, and it is also what stable nuclides
        // pass to UpdateModel.
        DecayType type = DecayType.Explosion;

        if (isotope == null)
        {
            // Any pair not in the table, such as 6 protons with 20 neutrons, counts as Critical.
            currentState = NucleusState.Critical;
            infoText.text = $"Protons: {p}, Neutrons: {n}\nNo such isotope is known: it flies apart at once.";
        }
        else
        {
            currentState = isotope.isStable ? NucleusState.Stable : NucleusState.Unstable;
            // The decay is drawn again on every change, so returning to the same unstable nuclide
            // can pick another branch.
            if (!isotope.isStable) type = DrawDecay(isotope);
            infoText.text = $"{isotope.isotopeName} ({(isotope.isStable ? "stable" : "unstable")})\nHalf-life: {isotope.halfLife}\nAbundance: {isotope.abundance}%\n{isotope.description}";
        }

        if (currentState != NucleusState.Stable) decayDropdown.value = (int)type;
        atomManager.UpdateModel(p, n, currentState, type);
    }

    // Draws one of the isotope's decay options by their probabilities.
    DecayType DrawDecay(IsotopeData isotope)
    {
        // The draw is cumulative. For Californium-252, a roll of 0.98 is not below Alpha's sum of
        // 0.969 but is below 1.0, giving Fission; a roll of 0.5 gives Alpha.
        float roll = Random.value, sum = 0f;
        foreach (var option in isotope.decayOptions)
        {
            sum += option.probability;
            if (roll < sum) return option.type;
        }
        // Reached when the roll is not below the total of all branches. DrawDecay is called only
        // for unstable nuclides, which have at least one branch, so this index exists.
        return isotope.decayOptions[isotope.decayOptions.Count - 1].type;
    }

    public DecayType GetCurrentDecayType()
    {
        return (DecayType)decayDropdown.value;
    }

    /// <summary>
    /// Moves the sliders to the daughter nucleus and rebuilds the model once for it.
    /// </summary>
    public void UpdateSliders(int p, int n, DecayType decayType)
    {
        // Silent writes stop each slider's listener from running its own lookup; the slider still
        // clamps the value and, with whole numbers, rounds it.
        protonSlider.SetValueWithoutNotify(p);
        neutronSlider.SetValueWithoutNotify(n);
        // The daughter gets its own lookup, so an unstable daughter draws its next decay here.
        OnSlidersChanged();
        // This runs after the lookup so the decay name sits above the daughter's text instead of
        // being overwritten by it.
        infoText.text = $"{decayType} decay produced:\n{infoText.text}";
    }
}
