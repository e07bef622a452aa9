/*
 * Decides when the conversion offer window opens as a new offer or as a celebration, and grants an
 * imp when the window reports a claim. SurfaceOffer and GrantReward store the request in static
 * flags while the game is in SyncState or no instance exists. Otherwise they start a coroutine on
 * the single live instance, and Awake replays a stored request once an instance with a window
 * appears. Each coroutine polls ShouldWait every quarter second, then ShowOfferWindow opens the
 * window and clears both flags. TryEnableOfferUI recomputes the static EnableOfferUI and raises
 * OnChangeEnabled when it changes.
 */
using System;
using System.Collections;
using UnityEngine;

public class SpenderConversionOfferController : MonoBehaviour
{
  public enum ConversionOfferType
  {
    FIRST_SPEND,
    PACKAGE
  };
  /// <summary>
  /// Set by TryEnableOfferUI: FIRST_SPEND whenever the offer duration in hours is positive, PACKAGE
  /// only when a matching package makes the offer valid.
  /// </summary>
  public static ConversionOfferType OfferType = ConversionOfferType.FIRST_SPEND;
  public SpenderConversionOfferWindow OfferWindow;
  /// <summary>
  /// Gem count of the matched package; written only on a valid package check, so otherwise it keeps
  /// its last value.
  /// </summary>
  public static uint PackageOfferGems = 0;

  public static bool EnableOfferUI = false;
  public static event Action OnChangeEnabled;

  /// <summary>
  /// Request stored while syncing or without an instance; a later SurfaceOffer overwrites the
  /// stored start and duration.
  /// </summary>
  private static bool m_offerPending = false;
  private static long m_offerStartTimeMS = 0;
  private static long m_offerDurationMS = 0;
  private static bool m_celebrationPending = false;

  private static SpenderConversionOfferController m_instance = null;

  void Awake()
  {
    if (m_instance == null)
    {
      // Only the first instance registers; a later one deactivates its own GameObject instead.
      m_instance = this;

      if (OfferWindow != null)
      {
        OfferWindow.OnImpClaimed += GrantMagicImp;

        if (m_offerPending)
        {
          // Copies the stored times onto the player before the coroutine starts.
          GameManager.CurrentPlayer.spender_conversion_offer_start_time = m_offerStartTimeMS;
          GameManager.CurrentPlayer.spender_conversion_offer_duration_ms = m_offerDurationMS;

          StartCoroutine(WaitSurfaceOffer());
        }
        else if (m_celebrationPending)
        {
          StartCoroutine(WaitGrantReward());
        }
      }
    }
    else
    {
      gameObject.SetActive(false);
    }
  }

  private void OnDestroy()
  {
    if (m_instance == this)
    {
      OfferWindow.OnImpClaimed -= GrantMagicImp;

      m_instance = null;
    }
  }

  private void Update()
  {
    // Returns while the UI is off, so this only re-checks an enabled offer: once the timer runs
    // out, or every frame in package mode.
    if (GameManager.CurrentPlayer == null || !EnableOfferUI)
      return;

    if (GameManager.CurrentPlayer.SpenderConversionOfferTimeRemainingMS <= 0 ||
      GameManager.CoreData.spender_package_enabled != 0)
    {
      TryEnableOfferUI();
    }
  }

  public static void SurfaceOffer(long offerStartTimeMS, long offerDurationMS)
  {
    if (DkUtil.IsCurrentGameState<SyncState>() || m_instance == null)
    {
      m_offerPending = true;
      m_offerStartTimeMS = offerStartTimeMS;
      m_offerDurationMS = offerDurationMS;
    }
    else
    {
      m_instance.StartCoroutine(m_instance.WaitSurfaceOffer());
    }
  }

  public static void GrantReward()
  {
    if (DkUtil.IsCurrentGameState<SyncState>() || m_instance == null)
    {
      m_celebrationPending = true;
    }
    else
    {
      m_instance.StartCoroutine(m_instance.WaitGrantReward());
    }
  }

  public static void TryEnableOfferUI()
  {
    bool valid = false;
    // A pending offer forces valid to false, hiding the offer UI until ShowOfferWindow clears the
    // flag.
    if (GameManager.CurrentPlayer != null && GameManager.CoreData != null &&
      !m_offerPending)
    {
      bool isFull = GameManager.CurrentPlayer.num_imps >= (long)GameManager.CoreData.max_imps;
      bool isTutorialing = MonoSingleton<TutorialController>.Instance != null && MonoSingleton<TutorialController>.Instance.InAnyTutorial;
      if (GameManager.CoreData.spender_conversion_offer_duration_h > 0)
      {
        // A negative start time means no offer timer is running.
        bool isOfferCounting = GameManager.CurrentPlayer.spender_conversion_offer_start_time >= 0;
        valid = isOfferCounting && !isFull && !isTutorialing &&
          GameManager.CurrentPlayer.cached_total_spent_dpm == 0;

        OfferType = ConversionOfferType.FIRST_SPEND;
      }
      else if (GameManager.CoreData.spender_package_enabled != 0)
      {
        bool hasSpent = false;
        // Looked up by the current imp count; null means no package for that count.
        CoreData.SpenderPackage package = GameManager.CoreData.GetSpenderPackage((uint)GameManager.CurrentPlayer.num_imps);
        valid = !isFull && !isTutorialing && !hasSpent && (null != package);
        if (valid)
        {
          OfferType = ConversionOfferType.PACKAGE;
          PackageOfferGems = package.num_gems;
        }
      }
    }

    // Raising the event only on a change keeps the per-frame checks from Update from notifying
    // listeners every frame.
    if (EnableOfferUI != valid)
    {
      EnableOfferUI = valid;
      if (OnChangeEnabled != null)
      {
        OnChangeEnabled();
      }
    }
  }

  private IEnumerator WaitSurfaceOffer()
  {
    TryEnableOfferUI();

    while (ShouldWait())
    {
      yield return new WaitForSeconds(0.25f);
    }

    m_instance.ShowOfferWindow(SpenderConversionOfferWindow.WindowState.NEW_OFFER);
  }

  private IEnumerator WaitGrantReward()
  {
    while (ShouldWait())
    {
      yield return new WaitForSeconds(0.25f);
    }

    m_instance.ShowOfferWindow(SpenderConversionOfferWindow.WindowState.CELEBRATION);
  }

  private void ShowOfferWindow(SpenderConversionOfferWindow.WindowState State)
  {
    OfferWindow.State = State;
    OfferWindow.gameObject.SetActive(true);

    // Clearing both flags consumes whichever request was stored, so it is not replayed by a later
    // Awake.
    m_offerPending = false;
    m_celebrationPending = false;
  }

  private void GrantMagicImp()
  {
    // At the imp cap a claim adds nothing and spawns nothing.
    if (GameManager.CurrentPlayer.num_imps < GameManager.CoreData.max_imps)
    {
      GameManager.CurrentPlayer.num_imps++;
      GameManager.CreatureManager.SpawnCreature("imp", SpawnType.ST_INIT, Creature.TeamType.Defensive, -1, MinionType.MT_MINION);
    }
  }

  private bool ShouldWait()
  {
    bool loadingScreenActive = LoadingScreen.GetState() != LoadingScreen.State.Null;

    // Also counts as blocking while the player has cached achievements, even if the unlocks window
    // is hidden.
    bool chestWindowActive = MonoSingleton<BuildUIController>.Instance != null &&
      (MonoSingleton<BuildUIController>.Instance.UnlocksWindow.gameObject.activeInHierarchy ||
        GameManager.CurrentPlayer.GetCachedAchievements().Count > 0);

    bool tutorialOpen = MonoSingleton<TutorialController>.Instance.InHint ||
      MonoSingleton<TutorialController>.Instance.InAnyTutorial;

    bool rateMyAppOpen = MonoSingleton<BuildUIController>.Instance.RateMyAppWindow.activeSelf;

    bool optionsWindowOpen = GameSettingsWindow.WindowShowing;

    bool isAsyncTransaction = !MTXResolutionCache.AllowNewPurchase() ||
                              DialogWindow.IsShowing();

    // Any build UI state other than Initial or Shop blocks the window.
    bool notIdle = BuildUIController.CurrentState != BuildUIController.State.Initial &&
    BuildUIController.CurrentState != BuildUIController.State.Shop;

    bool showingWhatsNew = MonoSingleton<WhatsNewWindow>.Instance.WindowRoot.activeSelf;

    return (loadingScreenActive ||
      chestWindowActive ||
      tutorialOpen ||
      rateMyAppOpen ||
      optionsWindowOpen ||
      isAsyncTransaction ||
      notIdle ||
      (ActionQueue.Length > 0) ||
      showingWhatsNew);
  }
}
