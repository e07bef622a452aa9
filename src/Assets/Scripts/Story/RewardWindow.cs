/*
 * Runs a chest-opening reward sequence as a small state machine. Show enters Start, which resets
 * the payout tween and spawns the chest, and the spawn then moves the window to Tapping. After
 * PressesToReveal taps the window grants gems, gold and stone, plays the open animation and payout
 * tween, waits HoldTime and reaches End. SetData must run before the reveal, which reads m_reward
 * and m_reason. Disabling stops coroutines, hides the 3D camera, fires OnClaim unless the state is
 * Init, and then clears all subscribers.
 */
using System.Collections;
using UnityEngine;

public class RewardWindow : MonoBehaviour
{
    public GameObject Parent;
    public Camera Camera3D;
    public GameObject ChestParent;
    public GameObject ChestPrefab;
    public UITweenGroup RevealPayout;
    public UIResourceDisplay Payout;
    public GameObject FooterParent;
    public UILabel FooterLabel;

    #region Serializeed Variables
    public float HoldTime = 3.0f; // How long the reward is displayed before closing
    public int PressesToReveal = 3; // How many times the player has to press the chest before it opens
    #endregion

    #region Private Variables
    private RewardData m_reward;
    private string m_reason;

    private RewardWindowState m_state;
    private uint m_pressCount;

    private RewardChestController m_chestController;
    #endregion

    #region Public Events
    public event System.Action OnClaim;
    #endregion

    #region Monobehaviour Methods
    private void Awake()
    {
        // chest
        GameObject chestObject = Instantiate(ChestPrefab) as GameObject;
        // When the prefab has no RewardChestController, the chest is left unparented and
        // m_chestController stays null.
        m_chestController = chestObject.GetComponentInChildren<RewardChestController>();
        if (m_chestController == null)
        {
            return;
        }

        chestObject.transform.parent = ChestParent.transform;
        chestObject.transform.localPosition = Vector3.zero;
        chestObject.transform.localRotation = Quaternion.identity;
        chestObject.transform.localScale = Vector3.one;
    }

    private void OnEnable()
    {
        // Hide is pushed as the back callback each time the window is enabled.
        BackKeyController.PushNavigationCallback(Hide);

        Set3DCameraEnabled(true);
    }

    private void OnDisable()
    {
        StopAllCoroutines();

        Set3DCameraEnabled(false);
        // OnClaim is skipped when disabled at Init, and the handlers are cleared so each
        // subscription fires at most once.
        if (OnClaim != null && State != RewardWindowState.Init)
        {
            OnClaim();
        }
        OnClaim = null;
    }

    private void Update()
    {
        // Turns the 3D camera back on every frame while enabled, in case something else
        // deactivated it.
        if (!Camera3D.gameObject.activeSelf)
        {
            Camera3D.gameObject.SetActive(true);
        }
    }
    #endregion

    #region UI Callbacks
    private void OnPressed()
    {
        if (State == RewardWindowState.Tapping)
        {
            m_pressCount++;
            m_chestController.PlayShake();
            Handheld.Vibrate();

            // m_pressCount is reset to 0 in Start, so with PressesToReveal 3 the third tap opens
            // the chest. Taps during Reward are ignored.
            if (m_pressCount == PressesToReveal)
            {
                State = RewardWindowState.Reward;
                AudioController.PostEvent(AudioController.Voice.ChestOpen, 1f);
            }
        }
        else if (State == RewardWindowState.End)
        {
            BackKeyController.GoBack();
        }
    }
    #endregion

    #region Public Methods
    public void Show()
    {
        Parent.SetActive(true);
        State = RewardWindowState.Start;
    }

    public void Hide()
    {
        // Before End, Hide calls GoBack itself; at End the window is already closing through a
        // GoBack from OnPressed.
        if (State != RewardWindowState.End)
        {
            BackKeyController.GoBack();
        }
        Parent.SetActive(false);
        State = RewardWindowState.Init;
    }

    public void SetData(RewardData reward, string reason)
    {
        m_reward = reward;
        m_reason = reason;

        Currency c = new Currency(reward.gems, ResourceMeter.Resource.Gems);
        Payout.SetResource(c);
    }
    #endregion

    #region Private Methods
    private void Set3DCameraEnabled(bool enabled)
    {
        if (Camera3D != null)
        {
            Camera3D.gameObject.SetActive(enabled);
        }
    }
    #endregion

    #region Helpers
    private RewardWindowState State
    {
        get { return m_state; }
        set
        {
            // Setting the same state again is ignored, so the coroutines for Start and Reward are
            // not started twice.
            if (m_state != value)
            {
                m_state = value;
                OnStateChanged(m_state);
            }
        }
    }

    private void OnStateChanged(RewardWindowState to)
    {
        switch (to)
        {
        case RewardWindowState.Start:
            RevealPayout.Reset();
            m_pressCount = 0;
            FooterParent.SetActive(true);
            FooterLabel.text = StringTables.Ui["REWARD_WINDOW_PROMPT"];

            StartCoroutine(SpawnChest());
            break;
        case RewardWindowState.Tapping:
            break;
        case RewardWindowState.Reward:
            FooterParent.SetActive(false);

            StartCoroutine(RevealReward());
            break;
        case RewardWindowState.End:
            FooterParent.SetActive(true);
            FooterLabel.text = StringTables.Ui["TAP_TO_CONTINUE"];
            break;
        }
    }

    private IEnumerator SpawnChest()
    {
        yield return StartCoroutine(m_chestController.PlaySpawn());
        State = RewardWindowState.Tapping;
    }

    private IEnumerator RevealReward()
    {
        // Resources are granted before the first yield, so they are added even if the window is
        // disabled during the animations.
        GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Gems, m_reward.gems, m_reason);
        GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Gold, m_reward.gold, m_reason);
        GameManager.CurrentPlayer.AddResource(ResourceMeter.Resource.Stone, m_reward.stone, m_reason);

        yield return StartCoroutine(m_chestController.PlayOpen());

        RevealPayout.Play();
        // The window waits for the tween duration and then for HoldTime; a 1 second tween with
        // HoldTime 3 reaches End 4 seconds after the chest opens.
        yield return new WaitForSeconds(RevealPayout.Duration);

        yield return new WaitForSeconds(HoldTime);
        State = RewardWindowState.End;
    }

    private enum RewardWindowState
    {
        Init,
        Start,
        Tapping,
        Reward,
        End
    }
    #endregion
}
