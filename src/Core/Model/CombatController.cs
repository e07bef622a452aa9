using UnityEngine;

// The raid in progress: the selected deploy button puts its creature on the tapped tile, and the
// raid clock runs from the first action to the end of combat.
public class CombatController : InputListener
{
    private float m_secondsLeft;
    private bool m_ended;

    public DeployButton CurrentDeployButton { get; set; }

    // the deployed immortal follows taps while its button, in its Control state, is the selected one
    public Creature ControlledCreature
    {
        get
        {
            DeployButton button = CurrentDeployButton;
            return button != null && button.State == DeployButton.DeployButtonBehavior.Control ? button.ControlledCreature : null;
        }
    }
    public bool ShowControlIndicators { get { return ControlledCreature != null && !ControlledCreature.Dead; } }

    private void Awake()
    {
        GameManager.CombatController = this;
        m_secondsLeft = GameManager.CoreData != null ? GameManager.CoreData.raid_duration_s : 0f;
    }

    private void Start()
    {
        if (GameManager.CombatManager != null)
        {
            GameManager.CombatManager.OnCombatStart += CombatManager_OnCombatStart;
            GameManager.CombatManager.OnCombatEnd += CombatManager_OnCombatEnd;
        }
        RaidUIController.ShowStartTimer();
    }

    private void OnDestroy()
    {
        if (GameManager.CombatManager != null)
        {
            GameManager.CombatManager.OnCombatStart -= CombatManager_OnCombatStart;
            GameManager.CombatManager.OnCombatEnd -= CombatManager_OnCombatEnd;
        }
        if (GameManager.CombatController == this)
            GameManager.CombatController = null;
    }

    // however the combat starts (a deploy, a spell, the defense's raiders), the "Raid begins in:" banner goes
    private void CombatManager_OnCombatStart()
    {
        RaidUIController.HideStartTimer();
    }

    private void CombatManager_OnCombatEnd()
    {
        m_ended = true;
    }

    private void Update()
    {
        // a defense raid or a replay begins on its own: the raiders deploy themselves, the recording plays
        if ((GameManager.DefenseRaid != null || DkUtil.IsCurrentGameState<PvpReplayState>()) && GameManager.CombatManager != null && !GameManager.CombatManager.Started && !m_ended)
            GameManager.CombatManager.StartCombat(CombatManager.CombatStartReason.DEPLOY);
        if (GameManager.CombatManager == null || !GameManager.CombatManager.Started || m_ended || TurnController.Instance.Paused)
            return;
        ConsumeSeconds(Time.deltaTime);
    }

    public void ConsumeSeconds(float seconds)
    {
        m_secondsLeft = Mathf.Max(0f, m_secondsLeft - seconds);
        RaidUIController.UpdateTimerLabel((long)(m_secondsLeft * 1000));
        if (m_secondsLeft <= 0f && !m_ended)
            GameManager.CombatManager.EndCombat();
    }

    public void CancelImmortalControl()
    {
        if (ControlledCreature != null)
            CurrentDeployButton.SetSelected(false);
    }

    public override bool OnTap(int touchId, Vector2 screenPos)
    {
        DungeonCube cube = InputController.GetCubeFromScreenPos(screenPos);
        if (cube == null || m_ended)
            return false;
        if (ShowControlIndicators)
        {
            GameManager.Layout.RequestPath(ControlledCreature, cube.Position);
            return true;
        }
        if (CurrentDeployButton == null || CurrentDeployButton.Count == 0 || !cube.IsPassable || cube.ContainsBuilding)
            return false;
        Deploy(CurrentDeployButton, cube.Position);
        return true;
    }

    private void Deploy(DeployButton button, IntVector2 tile)
    {
        Creature creature = GameManager.CreatureManager.SpawnCreature(button.CreatureType, SpawnType.ST_DEPLOY, tile, Creature.TeamType.Offensive, -1, button.MinionType);
        if (creature == null)
            return;
        GameManager.CombatManager.OnCreatureDeployed(creature);
        TelemetryManager.LogDeployMinion(creature.Type, button.MinionType.ToString(), GameManager.CombatType.ToString(), creature.Tier);
        button.DecrementCount();
        if (button.MinionType != MinionType.MT_MINION)
            button.ControlledCreature = creature;
        button.Deploy(tile);
    }
}
