using System.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Handles GameObject instances for effects (explosions, teleports, etc) that need to be played on demand.
/// Attach to the overworld object where the effectData objects are held
/// Effects connect to AkGameObjectTracker so the sounds in the effects can be made 3D
/// </summary>
public class EffectController : MonoBehaviour {
  
  private static EffectController s_effectController;
  
  public Material FlashMaterial;

  [Serializable]
  public class FlashData {
    public string Name;
    public float Duration = 3f;
    public float Speed = 6f;
    public Color Color = new Color(0.24f, 0.41f, 0.47f);
    public AnimationCurve Curve;
  }
  public FlashData[] SpellFlashes;
  
  public enum EffectPriority {
    DEFAULT,
    CRITICAL,
  }

  public enum AmbientLightTransitionType {
    DEFAULT,
    OVERRIDE,
  }

  private class EffectData {
    public GameObject Effect;
    private List<Animation> m_animations = null;
    private List<ParticleSystem> m_particleSystems = null;

    public EffectData(GameObject effect) {
      Effect = effect;

      Animation[] foundAnimations = effect.GetComponentsInChildren<Animation>();
      if (foundAnimations.Length != 0) {
        m_animations = new List<Animation>(foundAnimations);
      }

      ParticleSystem[] foundParticleSystems = effect.GetComponentsInChildren<ParticleSystem>();
      if (foundParticleSystems.Length != 0) {
        m_particleSystems = new List<ParticleSystem>(foundParticleSystems);
      }
    }

    /// <summary>
    /// Only animations and particle systems found at creation count. An effect with neither is
    /// never playing and is destroyed on the next Update.
    /// </summary>
    public bool IsPlaying {
      get {
        return m_animations != null || m_particleSystems != null;
      }
    }

    public void Update() {
      // When the effect was destroyed elsewhere, for example with a parent it was attached to, the
      // entry is cleared so Update drops it.
      if (Effect == null) {
        m_animations = null;
        m_particleSystems = null;
        return;
      }

      if (m_animations != null) {
        for (int i = m_animations.Count - 1; i >= 0; i--) {
          if (!m_animations[i].isPlaying) {
            m_animations.RemoveAt(i);
          }
        }
        if (m_animations.Count == 0) {
          m_animations = null;
        }
      }
      if (m_particleSystems != null) {
        for (int i = m_particleSystems.Count - 1; i >= 0; i--) {
          if (!m_particleSystems[i].isPlaying) {
            m_particleSystems.RemoveAt(i);
          }
        }
        if (m_particleSystems.Count == 0) {
          m_particleSystems = null;
        }
      }
    }
  }

  /// <summary>
  /// Root transform of dungeon level. All instanced VFX should be made children of this transform when possible
  /// </summary>
  static Transform m_effectParent;

  static List<EffectData> m_effectList;
  
  // Interpolation vars for manipulating ambient lights
  static Color s_targetAmbientLight;
  static float s_ambientLightTransitionStartTime;
  static float s_ambientLightTransitionDuration;
  static AmbientLightTransitionType s_ambientTransitionType = AmbientLightTransitionType.DEFAULT;
  static Color s_currentAmbientLight;

  // The color list to use when resetting ambient lights
  static List<Color> s_defaultAmbientLights = new List<Color>();
  static float s_defaultAmbientLightTransitionDuration;

  // Variables for handling whole screen gradient effect
  static Renderer s_gradientRenderer;

  static Material s_originalGradientMaterial;
  static Material s_flashGradientMaterial;

  static AnimationCurve s_flashCurve;
  static float s_endFlashTime;
  static float s_flashSpeed;
  static float s_flashAlpha;



  void Awake() {
    // FlashScreen reaches the flash data through this instance, and the latest Awake wins.
    s_effectController = this;

    m_effectParent = transform;
    m_effectList = new List<EffectData>();

    // Static fields outlive this component, so the list is cleared, then seeded with the scene's
    // ambient light to make it non-empty from the start.
    s_defaultAmbientLights.Clear();
    s_defaultAmbientLights.Add(RenderSettings.ambientLight);
    ResetAmbientLight();
  }

  void Start() {
    GameObject gradientGameObject = GameObject.Find("ScreenGradient");
    if (gradientGameObject != null) {
      Renderer[] renders = gradientGameObject.GetComponentsInChildren<Renderer>(true);
      if (renders.Length > 0) {
        s_gradientRenderer = renders[0];
        s_originalGradientMaterial = s_gradientRenderer.material;
      }
    }

    if (FlashMaterial != null) {
      // This is a copy, so the SetColor calls during a flash never change the FlashMaterial asset.
      s_flashGradientMaterial = Instantiate(FlashMaterial) as Material; 
    }
  }

  void Update() {
    // Update the effectList's list of effects that are playing
    // The entries should be removed automatically when they stop playing
    for (int i = m_effectList.Count - 1; i >= 0; i--) {
      m_effectList[i].Update();

      if (!m_effectList[i].IsPlaying) {
        // Destroy the gameObject for this effect
        Destroy(m_effectList[i].Effect);
        m_effectList.RemoveAt(i);
      }
    }

    // Evaluate the ambient lights based on the desired effect
    if (s_ambientLightTransitionStartTime != 0 && DKQuality.s_doLighting) {
      float t = Time.time - s_ambientLightTransitionStartTime;
      // A zero duration (the TransitionAmbientLight default) lands here on the first frame, so the
      // division below never sees 0.
      if (t >= s_ambientLightTransitionDuration) {
        RenderSettings.ambientLight = s_targetAmbientLight;

        s_currentAmbientLight = s_targetAmbientLight;

        // If the last effect was an override then just stay here
        if (s_ambientTransitionType == AmbientLightTransitionType.OVERRIDE) {
          s_ambientLightTransitionStartTime = 0;
        }
        else {
          // If it was a default effect then go to the next default effect
          TransitionAmbientLight(GetNextAmbientColor(), AmbientLightTransitionType.DEFAULT, s_defaultAmbientLightTransitionDuration);
        }
      }
      else {
        // Linear blend by elapsed share. Example: duration 2 s, t 0.5 s → s 0.25, a quarter of the
        // way. s_currentAmbientLight changes only on arrival, so a transition started midway
        // blends from the last color reached.
        float s = t / s_ambientLightTransitionDuration;
        RenderSettings.ambientLight = Color.Lerp(s_currentAmbientLight, s_targetAmbientLight, s);
      }
    }

    // A nonzero end time marks a running flash. FlashGradient refuses new flashes until this
    // resets it to 0.
    if (s_endFlashTime > 0f && s_gradientRenderer != null && s_originalGradientMaterial != null) {
      if (Time.time >= s_endFlashTime) {
        s_gradientRenderer.material = s_originalGradientMaterial;

        // Zero this out so that other screen gradient effects can be applied.
        s_endFlashTime = 0f;
      }
      else {
        // s_flashAlpha grows by Speed per second and PingPong folds it into 0→1→0. Example: speed
        // 6, after 0.25 s alpha 1.5 → curve evaluated at 0.5. Duration 3 gives 9 up-and-down
        // passes.
        s_flashAlpha += Time.deltaTime * s_flashSpeed;
        SetFlashAlpha(s_flashCurve.Evaluate(Mathf.PingPong(s_flashAlpha, 1f)));
      }      
    }
  }

  /// <summary>
  /// Plays an effect depending on DunInt loc
  /// </summary>
  public static GameObject Play(GameObject effectPrefab, IntVector2 tilePos, EffectPriority priority = EffectPriority.DEFAULT) {
    // Tile centre, with tile y on world z. Example: tile (3, 5) → (3.5, 0, 5.5).
    return Play(effectPrefab, new Vector3(tilePos.x + 0.5f, 0.0f, tilePos.y + 0.5f), priority);
  }

  /// <summary>
  /// The pos y value is the floating height
  /// </summary>
  public static GameObject Play(GameObject effectPrefab, Vector3 pos, EffectPriority priority = EffectPriority.DEFAULT) {
    return Play(effectPrefab, pos, Quaternion.identity, priority);
  }

  public static GameObject Play(GameObject effectPrefab, Vector3 pos, Quaternion rotation,
    EffectPriority priority = EffectPriority.DEFAULT) {
    if (effectPrefab != null) {
      // Set limit for number of particles at a time.
      // Override this limit if critical priority is used on the effect.
      if (m_effectList.Count < DKQuality.s_maxNumEffects || priority == EffectPriority.CRITICAL) {        
        GameObject effectInstance = GetInstance(effectPrefab, pos, rotation);

        if (m_effectParent != null) {
          effectInstance.transform.parent = m_effectParent;
        }

        // Add this effect to the list being managed
        m_effectList.Add(new EffectData(effectInstance));

        // make sure there is an AkGameObjectTracker so the audio gets played
        if (effectInstance.GetComponent<AkGameObjectTracker>() == null) {
          effectInstance.AddComponent<AkGameObjectTracker>();
        }
        
        return effectInstance;
      }
    }

    return null;
  }

  /// <summary>
  /// Play effects attached to objects. Useful for casting effects to determine location.
  /// </summary>
  public static GameObject Play(GameObject effectPrefab, GameObject parent, EffectPriority priority = EffectPriority.DEFAULT) {

    return Play(effectPrefab, parent, new Vector3(), priority);
  }

  /// <summary>
  /// Play effects attached to objects. Useful for casting effects to determine location.
  /// </summary>
  public static GameObject Play(GameObject effectPrefab, GameObject parent, Vector3 offset, 
    EffectPriority priority = EffectPriority.DEFAULT) {
    if (effectPrefab != null) {
      // Set limit for number of particles at a time.
      // Override this limit if critical priority is used on the effect.
      if (m_effectList.Count < DKQuality.s_maxNumEffects || priority == EffectPriority.CRITICAL) {
        // Instantiate the prefab.
        GameObject effectInstance = GetInstance(effectPrefab, parent.transform.position, parent.transform.rotation);

        Transform transform = effectInstance.transform;
        transform.parent = parent.transform;
        transform.localPosition = offset;

        // Keep the effect facing the same way it was oriented at the start.
        transform.rotation = Quaternion.Euler(0, parent.transform.rotation.eulerAngles.y, 0);

        // Add this effect to the list being managed
        m_effectList.Add(new EffectData(effectInstance));
        
        return effectInstance;
      }
    }

    return null;
  }

  /// <summary>
  /// Play effects from one dungeon square to another. Effect is rotated to direction of player attack and scaled to correct distance.
  /// </summary>
  public static GameObject PlayP2P(GameObject effectPrefab, Vector3 source, Vector3 dest) {
    GameObject effectInstance = Play(effectPrefab, source);

    if (effectInstance != null) {
      ParticleSystem particleSystem = effectInstance.GetComponentInChildren<ParticleSystem>();

      if (particleSystem != null) {
        // LookAt aims forward at dest, then the local 180° yaw turns that axis back toward source.
        particleSystem.transform.LookAt(dest);
        particleSystem.transform.localRotation *= Quaternion.Euler(0,180,0);

        float dist = Vector3.Distance(source, dest);

        // Set length scale of particle that will get this effect.
        ParticleSystemRenderer renderer = particleSystem.GetComponent<ParticleSystemRenderer>();

        // The stretch matches the gap. Example: points 4 units apart → lengthScale 4.
        renderer.lengthScale = dist;
      }
    }

    return effectInstance;
  }

  public static void Stop(GameObject effectInstance) {
    // An instance not in the list, or already removed, is left alone.
    int idx = m_effectList.FindIndex(t => t.Effect == effectInstance);
    if (idx >= 0) {
      Destroy(effectInstance);
      m_effectList.RemoveAt(idx);
    }
  }

  /// <summary>
  /// This is used to set the list of colors to cycle through for the ambient lights when the DEFAULT ambient transition effect is called.
  /// Can be used for making damage indicators show up by setting red as the next color
  /// </summary>
  public static void SetDefaultAmbientLights(Color[] colors, float transitionDuration) {
    // An empty array is ignored. The list always keeps at least one color, so index 0 stays valid
    // in ResetAmbientLight and GetNextAmbientColor.
    if (colors.Length == 0) {
      return;
    }
    s_defaultAmbientLights = new List<Color>(colors);
    s_defaultAmbientLightTransitionDuration = transitionDuration;

    ResetAmbientLight();
  }

  public static void TransitionAmbientLight(Color targetColor, AmbientLightTransitionType type,
    float transitionDuration = 0) {
    s_targetAmbientLight = targetColor;
    s_ambientTransitionType = type;
    s_ambientLightTransitionDuration = transitionDuration;
    s_ambientLightTransitionStartTime = Time.time;
  }

  public static void ResetAmbientLight() {
    RenderSettings.ambientLight = s_defaultAmbientLights[0];
    s_currentAmbientLight = RenderSettings.ambientLight;
    s_targetAmbientLight = s_defaultAmbientLights[s_defaultAmbientLights.Count > 1 ? 1 : 0];
    s_ambientLightTransitionDuration = s_defaultAmbientLightTransitionDuration;
    s_ambientTransitionType = AmbientLightTransitionType.DEFAULT;
    // With one default color there is nothing to cycle through, so start time 0 leaves the light
    // fixed.
    s_ambientLightTransitionStartTime = s_defaultAmbientLights.Count > 1 ? Time.time : 0f;
  }

  public static void TintObject(GameObject target, Color tint) {
    // If the object is a skinned prop, set the tint for each material on the skinned mesh
    SkinnedAnimation skinnedAnim = target.GetComponentInChildren<SkinnedAnimation>();
    if (skinnedAnim != null) {
      for (int i = 0; i < skinnedAnim.Renderers.Length; i++) {
        // Reading .material gives each renderer its own material instance, so the shared material
        // is not tinted.
        Material targetMaterial = skinnedAnim.Renderers[i].material;
        if (targetMaterial != null) {
          if (targetMaterial.HasProperty("_TintOverride")) {
            targetMaterial.SetColor("_TintOverride", tint);
          }
          else {
            targetMaterial.color = tint;
          }
        }
      }
    }
    else {
      // Try doing it on a MeshRenderer
      MeshRenderer[] renderers = target.GetComponentsInChildren<MeshRenderer>();
      foreach (MeshRenderer renderer in renderers) {
        Material targetMaterial = renderer.material;
        if (targetMaterial != null && targetMaterial.HasProperty("_TintOverride")) {
          targetMaterial.SetColor("_TintOverride", tint);
        }
      }

      // And also try doing it on a SkinnedMeshRenderer
      SkinnedMeshRenderer[] skinnedRenderers = target.GetComponentsInChildren<SkinnedMeshRenderer>();
      foreach (SkinnedMeshRenderer renderer in skinnedRenderers) {
        Material targetMaterial = renderer.material;
        if (targetMaterial != null && targetMaterial.HasProperty("_TintOverride"))
          targetMaterial.SetColor("_TintOverride", tint);
      }
    }
  }

  public static void ClearObjectTint(GameObject target) {
    SkinnedAnimation skinnedAnim = target.GetComponentInChildren<SkinnedAnimation>();
    if (skinnedAnim != null) {
      for (int i = 0; i < skinnedAnim.Renderers.Length; i++) {
        Material targetMaterial = skinnedAnim.Renderers[i].material;
        if (targetMaterial.HasProperty("_TintOverride")) {
          targetMaterial.SetColor("_TintOverride", skinnedAnim.SharedMaterial.GetColor("_TintOverride"));
        }
        else {
          targetMaterial.color = skinnedAnim.SharedMaterial.color;
        }
      }
    }
  }

  public static void FlashScreen(string spellName) {
    if (s_effectController != null) {
      s_effectController.FlashGradient(spellName);
    }
  }

  public static void MoveObjectToChild(Transform child) {
    child.parent = m_effectParent;
  }

  static Color GetNextAmbientColor() {
    // A target that is not in the list restarts the cycle at the first color. With duplicate
    // colors, IndexOf finds the first occurrence, so the cycle continues after it.
    if (s_defaultAmbientLights.Contains(s_targetAmbientLight)) {
      // Get the index of the current default ambient color
      int startAmbientIdx = s_defaultAmbientLights.IndexOf(s_targetAmbientLight) + 1;

      // If we have more to do in the list the get the next color
      if (s_defaultAmbientLights.Count > startAmbientIdx) {
        return s_defaultAmbientLights[startAmbientIdx];
      }
    }

    // If we made it all the way through the list reset back to the first color
    return s_defaultAmbientLights[0];
  }

  static GameObject GetInstance(GameObject effectPrefab, Vector3 pos, Quaternion rotation) {
    GameObject effectInstance = Instantiate(effectPrefab, pos, rotation) as GameObject;
    // Copying the prefab name keeps Unity's "(Clone)" suffix off the instance.
    effectInstance.name = effectPrefab.name;

    return effectInstance;
  }

  void FlashGradient(string spellName) {
    // We throw out all incoming flashes if we are in the middle of animating one.        
    if (s_endFlashTime == 0 && s_gradientRenderer != null && s_originalGradientMaterial != null && s_flashGradientMaterial != null) {
      // An unknown spell name plays no flash.
      FlashData flash = Array.Find(SpellFlashes, f => f.Name == spellName);
      if (flash != null) {
        s_endFlashTime = Time.time + flash.Duration;
        s_flashSpeed = flash.Speed;
        s_flashAlpha = 0f;
        s_gradientRenderer.material = s_flashGradientMaterial;
        s_flashGradientMaterial.SetColor("_TintColor", flash.Color);
        s_flashCurve = flash.Curve;
        SetFlashAlpha(s_flashAlpha);
      }      
    }
  }

  void SetFlashAlpha(float alpha) {
    if (s_flashGradientMaterial != null) {
      Color colorTint = s_flashGradientMaterial.GetColor("_TintColor");
      colorTint.a = alpha;
      s_flashGradientMaterial.SetColor("_TintColor", colorTint);
    }
  }
}
