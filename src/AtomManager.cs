/*
 * Builds and animates a model atom: a nucleus of proton and neutron rigidbodies held around
 * centerPoint by forces, plus electrons orbiting in fixed-capacity shells. UpdateModel is the
 * entry point. It stops any pending decay, destroys everything spawned, rebuilds the nucleus and
 * (for Stable or Unstable states) the electrons, and starts DecaySequence for Unstable or Critical
 * states. DecaySequence shakes the nucleus, plays one decay animation and reports the resulting
 * counts to the UI manager, or falls back to an explosion that clears and rebuilds the same model.
 * FixedUpdate reads the shared flags isCurrentStable and isFissionActive each physics step to
 * decide which forces apply, and a tap on the atom while it is stable rebuilds it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.EventSystems;

public class AtomManager : MonoBehaviour
{
    [Header("Prefabs")]
    public GameObject protonPrefab;
    public GameObject neutronPrefab;
    public GameObject electronPrefab;
    public Transform centerPoint;
    public Material trailMaterial;

    [Header("UI Reference")]
    public AtomUIManager uiManager;

    [Header("Nucleus Physics Settings")]
    public float attractionForce = 50f;      // å‘å¿ƒå‘¼å¸åŠ›é è®¾ 50
    /// <summary>
    /// FixedUpdate adds a random velocity of up to 0.05 times the current jitter per step; this is
    /// the resting value that UpdateModel restores.
    /// </summary>
    public float baseJitter = 5f;            // é®éœ¸åŠ›é è®¾ 5
    /// <summary>
    /// Impulse per particle in the explosion fallback; fission anchors also move apart at a quarter
    /// of this, 6.25 units per second at the default.
    /// </summary>
    public float explosionForce = 25f;       // è¡°ç¸®çˆ†ç‚¸åŠ›é è®¾ 25
    public float initialBurstForce = 10f;    // åˆå§‹åˆ†æ•£åŠ›é è®¾ 10
    /// <summary>
    /// Spacing between nucleus shells; shell k sits at radius k times this value.
    /// </summary>
    public float nucleusParticleDiameter = 1.05f; // ç²’å­æœ€å°é—´è·

    [Header("Decay Settings")]
    public float unstableDecayTime = 2f;
    public float criticalDecayTime = 0.5f;
    public float preDecayDuration = 0.2f;     // è¡°ç¸®å‰æ•´ä½“æŠ–åŠ¨æ—¶é—´
    public float preDecayJitterMultiplier = 15f; // æŠ–åŠ¨å‰å‰§çƒˆç¨‹åº¦
    /// <summary>
    /// Time scattered pieces remain before ClearAll and a rebuild; it is also how long fission
    /// anchors keep drifting apart.
    /// </summary>
    public float scatteredCleanupTime = 5f;    // çˆ†ç‚¸åæ¶ˆå¤±å¹¶æ¢å¤çš„æ—¶é—´
    public float decayParticleSpeed = 8f;      // å¿«æé€Ÿ
    /// <summary>
    /// Sideways offset from the camera for decay flight targets: alpha and emitted nucleons pass to
    /// the right, beta electrons to the left.
    /// </summary>
    public float cameraPassByOffset = 0.8f;

    [Header("Electron Orbit Settings")]
    public bool showElectrons = true;
    public float electronBaseRadius = 2.5f;  // ç¬¬ä¸€å±‚ç”µå­è·ç¦»
    public float electronShellInterval = 1.8f; // æ¯å±‚å¤–ç§»è·ç¦»
    /// <summary>
    /// Orbit speed in degrees per second is this value divided by the shell radius, so the first
    /// shell turns at 200 / 2.5 = 80 and the second at 200 / 4.3, about 46.5.
    /// </summary>
    public float electronBaseOrbitSpeed = 200f; // ç¬¬ä¸€å±‚è½¨é“é€Ÿåº¦

    public float electronExplosionSpeed = 15f; // ç”µå­çˆ†ç‚¸é£å‡ºé€Ÿåº¦

    [Header("Electron Trail Settings")]
    public bool showTrails = true;           // æ˜¯å¦æ˜¾ç¤ºæ‹–å°¾
    public float trailWidth = 0.05f;         // æ‹–å°¾å®½åº¦
    /// <summary>
    /// Trail time is one full orbit period times this value, so the first shell at 80 deg/s gets
    /// 4.5 s.
    /// </summary>
    public float trailLengthMultiplier = 1f; // æ‹–å°¾é•¿åº¦å€æ•° (è°ƒèŠ‚æ—¶é—´)

    [Header("Interaction Settings")]
    public float maxTapDistance = 15f;
    public float maxTapTime = 0.3f;     // æŒ‰ä¸‹åˆ°æ¾å¼€çš„æœ€å¤§æ—¶é—´

    /// <summary>
    /// Electron shell capacities in order; they total 118, and electrons beyond that count are not
    /// spawned.
    /// </summary>
    private readonly int[] shellCapacities = { 2, 8, 18, 32, 32, 18, 8 };
    private List<Rigidbody> nucleusParticles = new List<Rigidbody>();
    private List<ElectronData> electronDatas = new List<ElectronData>();
    /// <summary>
    /// True means attraction, jitter and orbiting are active; false means the explosion or fission
    /// mode in which pieces scatter.
    /// </summary>
    private bool isCurrentStable = true;
    private List<Transform> fissionTargets = new List<Transform>();
    /// <summary>
    /// Maps each nucleus particle to the fission anchor it is pulled toward; FixedUpdate reads it
    /// only while isFissionActive is set.
    /// </summary>
    private Dictionary<Rigidbody, Transform> particleToTarget = new Dictionary<Rigidbody, Transform>();

    /// <summary>
    /// A zero scatterDirection means the electron stays where it is once orbiting stops.
    /// </summary>
    class ElectronData { public GameObject obj; public Vector3 orbitAxis; public float orbitSpeed; public Vector3 scatterDirection; public TrailRenderer trail; }

    public enum DecayType { Explosion, Alpha, Beta, ElectronCapture, ProtonEmission, NeutronEmission, Fission }

    private float currentJitter;
    private Coroutine decayCoroutine;
    /// <summary>
    /// Counts from the last UpdateModel call, reused by tap rebuilds, the decay count arithmetic
    /// and the rebuild after an explosion.
    /// </summary>
    private int lastP, lastN;
    private AtomUIManager.NucleusState lastState;
    private DecayType currentDecayType = DecayType.Explosion;

    private Vector2 pointerDownPos;
    private float pointerDownTime;
    private bool isPointerDown = false;
    private bool isFissionActive;

    void Start()
    {
        if (uiManager == null)
        {
            uiManager = FindAnyObjectByType<AtomUIManager>();
        }
    }

    void Update()
    {
        // Input is ignored unless the stable model is shown, so a tap cannot restart an atom that
        // is waiting to decay.
        if (lastState != AtomUIManager.NucleusState.Stable) return;

        Pointer current = Pointer.current;
        if (current == null) return;

        // æŒ‰ä¸‹æ£€æµ‹ä¸é˜²ç©¿é€åˆ¤å®š
        if (current.press.wasPressedThisFrame)
        {
            // Touch is queried with its own touch id and the mouse with −1. Presses that start over
            // UI are not treated as taps.
            int pointerId = (current.device is Touchscreen touch) ? touch.primaryTouch.touchId.ReadValue() : -1;
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(pointerId))
            {
                // Clearing the flag keeps the release of a press that began over UI from counting
                // as a tap.
                isPointerDown = false; 
                return; // æ‹¦æˆª
            }

            pointerDownPos = current.position.ReadValue();
            pointerDownTime = Time.time;
            isPointerDown = true;
        }

        // æ¾å¼€æ£€æµ‹ä¸èŠ‚æµåˆ¤å®š
        if (isPointerDown && current.press.wasReleasedThisFrame)
        {
            isPointerDown = false;
            Vector2 releasePos = current.position.ReadValue();
            
            // A tap must be short and nearly stationary, which filters out drags and long presses.
            if (CheckTapCondition(releasePos))
            {
                HandleInteraction(releasePos);
            }
        }
    }

    bool CheckTapCondition(Vector2 endPos)
    {
        float distance = Vector2.Distance(pointerDownPos, endPos);
        float duration = Time.time - pointerDownTime;
        // Press at (100,100) and release 0.2 s later at (108,106): distance 10 < 15 and 0.2 < 0.3,
        // so it is a tap.
        return distance < maxTapDistance && duration < maxTapTime;
    }

    void HandleInteraction(Vector2 screenPos)
    {
        if (Camera.main == null) return;
        Ray ray = Camera.main.ScreenPointToRay(screenPos);
        if (Physics.Raycast(ray, out RaycastHit hitInfo))
        {
            // Nucleus particles and orbit electrons are parented to this object, so only a hit on
            // them rebuilds the model with the same counts, state and decay type; the shell layout
            // and orbit axes are randomized again.
            if (hitInfo.collider.transform.IsChildOf(this.transform))
            {
                UpdateModel(lastP, lastN, lastState, currentDecayType);
            }
        }
    }

    /// <summary>
    /// å¤–éƒ¨è°ƒç”¨ä»¥æ§åˆ¶ç”µå­æ˜¾éš
    /// </summary>
    public void SetShowElectrons(bool value, int p, int n, AtomUIManager.NucleusState state, DecayType dType)
    {
        showElectrons = value;
        ClearElectrons(); // å…ˆæ¸…é™¤ç°åœ¨çš„
        if (showElectrons)
        {
            if (state == AtomUIManager.NucleusState.Stable || state == AtomUIManager.NucleusState.Unstable)
            {
                GenerateElectrons(p);
            }
        }
    }

    public void UpdateModel(int protonCount, int neutronCount, AtomUIManager.NucleusState state, DecayType dType)
    {
        // Stopping the old sequence keeps its delayed ClearAll and rebuild from acting on the new
        // model.
        if (decayCoroutine != null) StopCoroutine(decayCoroutine);

        lastP = protonCount; lastN = neutronCount; lastState = state; currentDecayType = dType;
        isCurrentStable = true; // é»˜è®¤å›å½’
        isFissionActive = false; // âœ… é‡ç½®è£‚å˜æ ‡è®°
        currentJitter = baseJitter;
        // All flags are reset before ClearAll so FixedUpdate applies stable forces to the new
        // particles from the first step.
        ClearAll();

        GenerateNucleus(protonCount, neutronCount);
        if (showElectrons)
        {
            if (state == AtomUIManager.NucleusState.Stable || state == AtomUIManager.NucleusState.Unstable)
            {
                GenerateElectrons(protonCount);
            }
        }

        // Stable and other states start no decay and stay as built.
        if (state == AtomUIManager.NucleusState.Unstable) decayCoroutine = StartCoroutine(DecaySequence(unstableDecayTime));
        else if (state == AtomUIManager.NucleusState.Critical) decayCoroutine = StartCoroutine(DecaySequence(criticalDecayTime));
    }

    void GenerateNucleus(int p, int n)
    {
        // With zero particles neither the nucleus nor CalculateShellPositions runs; electrons can
        // still be generated.
        int total = p + n; if (total == 0) return;
        List<GameObject> parts = new List<GameObject>();
        for (int i = 0; i < p; i++) parts.Add(protonPrefab);
        for (int i = 0; i < n; i++) parts.Add(neutronPrefab);
        // Fisher–Yates shuffle, so protons and neutrons are mixed across shells instead of protons
        // filling the inner ones.
        for (int i = 0; i < parts.Count; i++) { int r = UnityEngine.Random.Range(i, parts.Count); var t = parts[i]; parts[i] = parts[r]; parts[r] = t; }

        List<Vector3> targetPos = CalculateShellPositions(total, nucleusParticleDiameter);

        for (int i = 0; i < total; i++)
        {
            Vector3 pos = targetPos[i];
            GameObject obj = Instantiate(parts[i], centerPoint.position + pos, Quaternion.identity, transform);
            Rigidbody rb = obj.GetComponent<Rigidbody>();
            // No gravity, light damping and sleepThreshold 0, so the bodies never sleep and the
            // per-step forces keep acting.
            rb.useGravity = false; rb.linearDamping = 0.5f; rb.sleepThreshold = 0f;
            
            // çˆ†å‘è„±ç¦»ï¼šåªæœ‰è¿œç¦»ä¸­å¿ƒçš„ç²’å­æ‰ä¼šè¢«æ¨å¼€ï¼Œä¸­å¿ƒç²’å­ä¿æŒä¸åŠ¨
            if (pos.sqrMagnitude > 0.001f)
                rb.AddForce(pos.normalized * initialBurstForce, ForceMode.Impulse);

            nucleusParticles.Add(rb);
        }
    }

    /// <summary>
    /// Places points on concentric spheres. Shell 0 holds one point at the origin. Shell k holds
    /// floor(4πk²) points, because area over diameter squared cancels the diameter: 12, then 50,
    /// then 113. For 10 particles this gives 1 centre point and 9 on shell 1.
    /// </summary>
    List<Vector3> CalculateShellPositions(int totalCount, float diameter)
    {
        List<Vector3> pts = new List<Vector3>();
        int rem = totalCount;
        int shell = 0;

        while (rem > 0)
        {
            // è®¡ç®—å½“å‰å£³å±‚è·ç¦»
            float R = shell * diameter;
            int maxInShell;

            if (shell == 0)
            {
                // æ ¸å¿ƒå±‚åªæ”¾ 1 ä¸ª
                maxInShell = 1;
            }
            else
            {
                float surfaceArea = 4f * Mathf.PI * R * R;
                float particleCircleArea = Mathf.Pow(diameter, 2f);
                maxInShell = Mathf.FloorToInt(surfaceArea / particleCircleArea);
                // The count is clamped to what remains, so the outermost shell spreads only the
                // real particles over the whole sphere.
                maxInShell = Mathf.Min(rem, Mathf.Max(1, maxInShell));
            }

            for (int i = 0; i < maxInShell; i++)
            {
                if (shell == 0)
                {
                    pts.Add(Vector3.zero);
                }
                else
                {
                    // ä½¿ç”¨ Fibonacci çƒé¢æ˜ å°„ç®—æ³•ï¼Œç¡®ä¿æ¯å±‚çš„å‡åŒ€æ€§
                    float yStep = 2f / maxInShell;
                    // Successive points turn by the golden angle of about 2.4 rad, which avoids
                    // lining them up in columns.
                    float theta = Mathf.PI * (3f - Mathf.Sqrt(5f)) * i;

                    // Heights are evenly spaced cell centres in (−1, 1); with 4 points, yStep is
                    // 0.5 and y is −0.75, −0.25, 0.25, 0.75.
                    float yVal = (i * yStep) - 1 + (yStep / 2f);
                    // Ring radius at height y, so the point lies on the unit sphere before scaling
                    // by R.
                    float r = Mathf.Sqrt(1 - Mathf.Pow(yVal, 2));

                    // çƒåæ ‡æ±‚ x,z
                    float xVal = Mathf.Cos(theta) * r;
                    float zVal = Mathf.Sin(theta) * r;

                    pts.Add(new Vector3(xVal, yVal, zVal) * R);
                }
            }

            rem -= maxInShell;
            shell++;
        }
        return pts;
    }

    /// <summary>
    /// Fills shells in order up to their capacity; 11 electrons give 2, 8 and 1.
    /// </summary>
    void GenerateElectrons(int count)
    {
        int remaining = count;
        for (int shell = 0; shell < shellCapacities.Length; shell++)
        {
            if (remaining <= 0) break;
            int inShell = Mathf.Min(remaining, shellCapacities[shell]);
            float radius = electronBaseRadius + (shell * electronShellInterval);
            float speed = electronBaseOrbitSpeed / radius;

            for (int i = 0; i < inShell; i++)
            {
                ElectronData ed = new ElectronData();
                ed.orbitAxis = UnityEngine.Random.onUnitSphere;
                ed.orbitSpeed = speed;

                // æ‰¾æ­£äº¤è½´
                Vector3 orthogonal = Vector3.Cross(ed.orbitAxis, Vector3.up).normalized;
                if (orthogonal.sqrMagnitude < 0.001f)
                    orthogonal = Vector3.Cross(ed.orbitAxis, Vector3.right).normalized;

                // Electrons in the same shell start evenly spaced by angle, but each has its own
                // random axis, so their orbits lie in different planes.
                Vector3 startDir = Quaternion.AngleAxis(i * 360f / inShell, ed.orbitAxis) * orthogonal;

                GameObject eObj = Instantiate(electronPrefab, centerPoint.position + startDir * radius, Quaternion.identity, transform);
                ed.obj = eObj;

                if (showTrails)
                {
                    TrailRenderer trail = eObj.AddComponent<TrailRenderer>();
                    trail.startWidth = trailWidth;
                    trail.endWidth = 0f;
                    trail.material = trailMaterial;
                    // æ ¹æ®è½¨é“å‘¨æœŸè‡ªåŠ¨è®¡ç®—æ‹–å°¾æ—¶é•¿ (å‘¨æœŸ = 360 / speed)
                    trail.time = (360f / speed) * trailLengthMultiplier;
                }

                ed.scatterDirection = Vector3.zero;

                electronDatas.Add(ed);
            }
            remaining -= inShell;
        }
    }

    IEnumerator DecaySequence(float delay)
    {
        // Clamped at zero so a decay time shorter than the shake phase does not give a negative
        // wait; the critical default gives 0.3 s.
        float safeDelay = Mathf.Max(0, delay - preDecayDuration);
        yield return new WaitForSeconds(safeDelay);

        // FixedUpdate reads the raised jitter at once, so the nucleus shakes by 15 times its usual
        // amount before it decays.
        currentJitter = baseJitter * preDecayJitterMultiplier;
        yield return new WaitForSeconds(preDecayDuration);

        DecayType selectedDecay = currentDecayType;
        if (uiManager != null)
        {
            // The UI manager's current choice overrides the stored decay type whenever a UI
            // manager is present.
            selectedDecay = uiManager.GetCurrentDecayType();
        }

        // Each decay applies only when the counts allow it; otherwise control breaks out to the
        // explosion fallback below. A successful decay reports its new proton and neutron counts
        // to the UI manager.
        switch (selectedDecay)
        {
            case DecayType.Alpha:
                if (lastP >= 2 && lastN >= 2)
                {
                    StartCoroutine(AlphaDecayAnimation());
                    // The alpha animation runs separately, so the counts are reported while the
                    // particles are still in flight.
                    if (uiManager != null) uiManager.UpdateSliders(lastP - 2, lastN - 2, selectedDecay);
                    yield break;
                }
                break;
            case DecayType.Beta:
                if (lastN >= 1)
                {
                    StartCoroutine(BetaDecayAnimation());
                    if (uiManager != null) uiManager.UpdateSliders(lastP + 1, lastN - 1, selectedDecay);
                    yield break;
                }
                break;
            case DecayType.ElectronCapture:
                if (lastP >= 1)
                {
                    // Unlike the other cases, this waits until the incoming electron reaches the
                    // centre before it reports the counts.
                    yield return StartCoroutine(ElectronCaptureAnimation()); // Inside coroutine returns on impact
                    if (uiManager != null) uiManager.UpdateSliders(lastP - 1, lastN + 1, selectedDecay);
                    yield break;
                }
                break;
            case DecayType.ProtonEmission:
                if (lastP >= 1)
                {
                    StartCoroutine(SingleParticleEmission(true));
                    if (uiManager != null) uiManager.UpdateSliders(lastP - 1, lastN, selectedDecay);
                    yield break;
                }
                break;
            case DecayType.NeutronEmission:
                if (lastN >= 1)
                {
                    StartCoroutine(SingleParticleEmission(false));
                    if (uiManager != null) uiManager.UpdateSliders(lastP, lastN - 1, selectedDecay);
                    yield break;
                }
                break;
            // Fission has no count check and reports no new counts; after the cleanup time it
            // rebuilds the same atom.
            case DecayType.Fission:
                {
                    isCurrentStable = false;
                    foreach (var eData in electronDatas) if (eData != null) eData.scatterDirection = UnityEngine.Random.onUnitSphere;

                    StartCoroutine(FissionDecayAnimation());
                    
                    yield return new WaitForSeconds(scatteredCleanupTime);
                    // UpdateModel sets isCurrentStable back to true, so the rebuild happens only
                    // if nothing restored the model during the wait.
                    if (!isCurrentStable)
                    {
                        isFissionActive = false;
                        ClearAll(); 
                        yield return new WaitForSeconds(1f);
                        UpdateModel(lastP, lastN, lastState, currentDecayType);
                    }
                    yield break;
                }
        }

        // Reached for the Explosion type or when a decay's count check fails.
        isCurrentStable = false;
        foreach (var rb in nucleusParticles) if (rb != null) rb.AddForce(UnityEngine.Random.onUnitSphere * explosionForce, ForceMode.Impulse);

        foreach (var eData in electronDatas) { if (eData != null) eData.scatterDirection = UnityEngine.Random.onUnitSphere; }

        yield return new WaitForSeconds(scatteredCleanupTime);
        if (!isCurrentStable)
        {
            ClearAll();
            yield return new WaitForSeconds(1f);
            // The rebuild uses the same counts and state, so an Unstable or Critical atom keeps
            // cycling through decay.
            UpdateModel(lastP, lastN, lastState, currentDecayType);
        }
    }

    /// <summary>
    /// Splits the nucleus into 2 clusters, or 3 with a 15% chance. Each shuffled group is
    /// teleported into a compact ball around its own anchor, and the anchors then drift outward.
    /// FixedUpdate pulls each particle toward its anchor through particleToTarget.
    /// </summary>
    IEnumerator FissionDecayAnimation()
    {
        isFissionActive = true;

        fissionTargets.Clear();
        particleToTarget.Clear();

        int clusterCount = UnityEngine.Random.value < 0.15f ? 3 : 2;
        int totalCount = nucleusParticles.Count;
        List<Rigidbody> particlesToMove = new List<Rigidbody>(nucleusParticles);

        // éšæœºæ‰“ä¹±é¡ºåº
        for (int i = 0; i < particlesToMove.Count; i++) { int r = UnityEngine.Random.Range(i, particlesToMove.Count); var t = particlesToMove[i]; particlesToMove[i] = particlesToMove[r]; particlesToMove[r] = t; }

        // 2. ç”Ÿæˆç­‰è·æ‹†ç¦»æ–¹å‘
        Vector3[] directions = new Vector3[clusterCount];
        if (clusterCount == 2)
        {
            directions[0] = UnityEngine.Random.onUnitSphere;
            // Two clusters fly in exactly opposite directions.
            directions[1] = -directions[0];
        }
        else // 3 ç°‡ï¼šä»¥éšæœºå¹³é¢ 120 åº¦ç­‰è·åˆ†å¸ƒ
        {
            Vector3 axis = UnityEngine.Random.onUnitSphere;
            Vector3 ortho = Vector3.Cross(axis, Vector3.up).normalized;
            if (ortho.sqrMagnitude < 0.001f) ortho = Vector3.Cross(axis, Vector3.right).normalized;

            directions[0] = axis;
            // ortho is perpendicular to axis, so rotating axis by 120° and 240° about it gives
            // three directions spread evenly in one plane.
            directions[1] = Quaternion.AngleAxis(120f, ortho) * axis;
            directions[2] = Quaternion.AngleAxis(240f, ortho) * axis;
        }

        int currentPartIdx = 0;
        float targetDist = 0.5f;

        for (int c = 0; c < clusterCount; c++)
        {
            // The last cluster takes the remainder: 20 particles in 3 clusters give 6, 6 and 8.
            int countInCluster = (c == clusterCount - 1) ? (totalCount - currentPartIdx) : (totalCount / clusterCount);

            GameObject anchor = new GameObject("FissionTarget_" + c);
            anchor.transform.position = centerPoint.position + directions[c] * targetDist;
            fissionTargets.Add(anchor.transform);

            // Spacing 0.95 packs each fragment slightly tighter than the nucleus spacing.
            List<Vector3> shapePos = CalculateShellPositions(countInCluster, 0.95f);

            for (int k = 0; k < countInCluster; k++)
            {
                Rigidbody rb = particlesToMove[currentPartIdx + k];
                // Velocities are cleared so teleported bodies do not keep their earlier motion.
                rb.linearVelocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.transform.position = anchor.transform.position + shapePos[k];
                particleToTarget[rb] = anchor.transform;
            }
            currentPartIdx += countInCluster;
        }

        yield return new WaitForSeconds(0.3f);
        // Stops if ClearAll or a rebuild ended fission during the pause, which also clears the
        // anchor list.
        if (!isFissionActive || fissionTargets.Count < clusterCount) yield break;

        float moveSpeed = explosionForce * 0.25f;
        float elapsed = 0f;
        while (elapsed < scatteredCleanupTime)
        {
            if (!isFissionActive || fissionTargets.Count < clusterCount) yield break;
            for (int c = 0; c < clusterCount; c++)
                if (fissionTargets[c] != null)
                    fissionTargets[c].position += directions[c] * moveSpeed * Time.deltaTime;

            elapsed += Time.deltaTime;
            yield return null;
        }

        isFissionActive = false;
        foreach (var t in fissionTargets) if (t != null) Destroy(t.gameObject);
        fissionTargets.Clear();
        particleToTarget.Clear();
    }

    /// <summary>
    /// Moves up to two protons and two neutrons, taken from the end of the particle list, onto a
    /// new parent at tetrahedral offsets. They are made kinematic and removed from
    /// nucleusParticles, so neither FixedUpdate nor ClearAll touches them. The group then spins
    /// toward a point beside the camera and is destroyed once it is within 1 unit.
    /// </summary>
    IEnumerator AlphaDecayAnimation()
    {
        GameObject alpha = new GameObject("AlphaParticle");
        alpha.transform.position = centerPoint.position;
        Vector3[] lp = { new Vector3(0.12f, 0.12f, 0.12f), new Vector3(-0.12f, -0.12f, 0.12f), new Vector3(-0.12f, 0.12f, -0.12f), new Vector3(0.12f, -0.12f, -0.12f) };
        int p = 0, n = 0, li = 0;
        // The loop stops as soon as both quotas are filled; at most four particles are taken, so
        // li never exceeds the offset array.
        for (int i = nucleusParticles.Count - 1; i >= 0 && (p < 2 || n < 2); i--)
        {
            Rigidbody rb = nucleusParticles[i]; if (rb == null) continue;
            // Classification relies on the instance name: anything without "Proton" in its name
            // counts as a neutron.
            bool isP = rb.gameObject.name.Contains("Proton");
            if (isP && p < 2 || !isP && n < 2)
            {
                if (isP) p++; else n++;
                rb.transform.SetParent(alpha.transform); rb.transform.localPosition = lp[li++];
                rb.isKinematic = true; nucleusParticles.RemoveAt(i);
            }
        }
        Vector3 target = Camera.main.transform.position + Camera.main.transform.right * cameraPassByOffset + Camera.main.transform.up * 0.5f;
        float rotSpd = 720f;
        Vector3 rotAxis = UnityEngine.Random.onUnitSphere;
        while (alpha != null && Vector3.Distance(alpha.transform.position, target) > 1f)
        {
            alpha.transform.position = Vector3.MoveTowards(alpha.transform.position, target, decayParticleSpeed * Time.deltaTime);
            alpha.transform.Rotate(rotAxis, rotSpd * Time.deltaTime);
            yield return null;
        }
        Destroy(alpha);
    }

    IEnumerator BetaDecayAnimation()
    {
        // The beta electron is not parented or tracked in a list, so ClearAll does not remove it;
        // only the Destroy below does.
        GameObject beta = Instantiate(electronPrefab, centerPoint.position, Quaternion.identity);
        if (showTrails) AddDecayTrail(beta, 0.8f);
        
        Vector3 target = Camera.main.transform.position + Camera.main.transform.right * -cameraPassByOffset + Camera.main.transform.up * 1f;
        yield return StartCoroutine(MoveToTarget(beta.transform, target, decayParticleSpeed * 1.5f));
        Destroy(beta);
    }

    IEnumerator ElectronCaptureAnimation()
    {
        // The electron starts off to the right of and above the camera, then flies into the
        // nucleus centre.
        Vector3 start = Camera.main.transform.position + Camera.main.transform.right * (cameraPassByOffset + 0.5f) + Camera.main.transform.up * 1f;
        GameObject el = Instantiate(electronPrefab, start, Quaternion.identity);
        if (showTrails) AddDecayTrail(el, 0.5f);
        yield return StartCoroutine(MoveToTarget(el.transform, centerPoint.position, decayParticleSpeed * 1.2f));
        Destroy(el);
    }

    /// <summary>
    /// Removes the last particle whose name matches the requested kind and flies it past the
    /// camera; if none matches, nothing happens.
    /// </summary>
    IEnumerator SingleParticleEmission(bool isP)
    {
        Rigidbody trb = null;
        for (int i = nucleusParticles.Count - 1; i >= 0; i--)
        {
            if (nucleusParticles[i].gameObject.name.Contains(isP ? "Proton" : "Neutron"))
            {
                trb = nucleusParticles[i]; nucleusParticles.RemoveAt(i); break;
            }
        }
        if (trb != null)
        {
            trb.isKinematic = true;
            Vector3 target = Camera.main.transform.position + Camera.main.transform.right * cameraPassByOffset + Camera.main.transform.up * -0.8f;
            yield return StartCoroutine(MoveToTarget(trb.transform, target, decayParticleSpeed));
            Destroy(trb.gameObject);
        }
    }

    /// <summary>
    /// Finishes when the object is within 1 unit of the target or has been destroyed.
    /// </summary>
    IEnumerator MoveToTarget(Transform t, Vector3 target, float speed)
    {
        while (t != null && Vector3.Distance(t.position, target) > 1f)
        {
            t.position = Vector3.MoveTowards(t.position, target, speed * Time.deltaTime);
            yield return null;
        }
    }

    void AddDecayTrail(GameObject obj, float time)
    {
        TrailRenderer t = obj.AddComponent<TrailRenderer>();
        t.startWidth = 0.1f; t.endWidth = 0; t.material = trailMaterial; t.time = time;
    }

    /// <summary>
    /// Clearing isFissionActive makes a running FissionDecayAnimation quit at its next check,
    /// because the anchors it moves are destroyed here.
    /// </summary>
    void ClearAll()
    {
        isFissionActive = false;
        foreach (var rb in nucleusParticles) if (rb != null) Destroy(rb.gameObject);
        nucleusParticles.Clear(); ClearElectrons();
        foreach (var t in fissionTargets) if (t != null) Destroy(t.gameObject);
        fissionTargets.Clear();
        particleToTarget.Clear();
    }

    void ClearElectrons()
    {
        foreach (var ed in electronDatas) if (ed.obj != null) Destroy(ed.obj);
        electronDatas.Clear();
    }

    void FixedUpdate()
    {
        if (centerPoint == null) return;
        foreach (var rb in nucleusParticles)
        {
            if (rb == null) continue;
            rb.WakeUp();
            if (isCurrentStable)
            {
                // This is a constant-magnitude pull regardless of distance, so particles settle by
                // damping rather than at an equilibrium radius.
                rb.AddForce((centerPoint.position - rb.position).normalized * attractionForce, ForceMode.Acceleration);
                // With the default jitter of 5 each kick is at most 0.25; during the pre-decay
                // shake (5 × 15) it is at most 3.75.
                rb.linearVelocity += UnityEngine.Random.insideUnitSphere * currentJitter * 0.05f;
                // Removes 5% of the velocity every physics step, which keeps the jitter from
                // building up.
                rb.linearVelocity *= 0.95f;
            }
            else if (isFissionActive && particleToTarget.ContainsKey(rb))
            {
                Transform anchor = particleToTarget[rb];
                if (anchor != null)
                {
                    // A tenfold pull (500 with defaults) and stronger damping keep each fragment
                    // clustered around its moving anchor.
                    rb.AddForce((anchor.position - rb.position).normalized * attractionForce * 10f, ForceMode.Acceleration);
                    rb.linearVelocity *= 0.92f;
                }
            }
        }
        foreach (var ed in electronDatas)
        {
            if (ed.obj == null) continue;
            // Orbiting uses the fixed timestep because it runs in FixedUpdate alongside the
            // physics forces.
            if (isCurrentStable) ed.obj.transform.RotateAround(centerPoint.position, ed.orbitAxis, ed.orbitSpeed * Time.fixedDeltaTime);
            else if (ed.scatterDirection != Vector3.zero) ed.obj.transform.position += ed.scatterDirection * electronExplosionSpeed * Time.fixedDeltaTime;
        }
    }
}

/// <summary>
/// Serializable record describing one isotope: proton and neutron counts, name, stability,
/// half-life stored as text, description and abundance.
/// </summary>
[System.Serializable]
public class IsotopeData
{
    public int protons;
    public int neutrons;
    public string isotopeName;
    public bool isStable;
    public string halfLife;
    public string description;
    /// <summary>
    /// Pairs each possible decay type with a probability value.
    /// </summary>
    public List<(AtomManager.DecayType type, float probability)> decayOptions = new List<(AtomManager.DecayType, float)>();
    public float abundance;
}
