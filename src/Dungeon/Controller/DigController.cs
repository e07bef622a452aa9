/*
 * Turns taps, holds and drags on dungeon cubes into dig tags and fills, keeps one marker object
 * for each tagged cube, and tells the server about each change through ClientNet messages. A tap
 * on a raised cube tags it or selects its existing tag. A hold claims the touch through m_touchId
 * and m_touchState, then a drag tags raised cubes or fills flat ones until OnTouchEnded releases
 * it. Newly tagged positions collect in m_updatedTagQueue, and SendUpdateDigQueueMessage sends
 * them together and empties the queue. A separate set of tutorial markers shows which cubes the
 * active tutorial sequence wants dug or filled, and TryEndDigTutorial ends that sequence once its
 * goal is met.
 */
using UnityEngine;
using dkprotocol;
using System.Collections.Generic;

/// <summary>
/// Init fetches DungeonLayoutController with GetComponent on this same object, so that component
/// must be present.
/// </summary>
[RequireComponent(typeof(DungeonLayoutController))]
public class DigController : InputListener
{
    /// <summary>
    /// The gesture the active touch is making. OnTouchMoved reads it to decide whether a crossed
    /// cube is tagged or filled, and SendUpdateDigQueueMessage sends new_value true only while it
    /// is DigTag.
    /// </summary>
    private enum TouchState
    {
        None,
        DigTag,
        DigUntag,
        Fill,
    }

    /// <summary>
    /// UserInput tags are reported to the job manager as user-made and start the dig hint sequence.
    /// Data tags are the saved ones that Init restores.
    /// </summary>
    public enum DigTagOrigin
    {
        UserInput,
        Data,
    }

    /// <summary>
    /// Prefab for tutorial markers; the DigTag field below is the prefab for real dig tags.
    /// </summary>
    public DigTag TutorialDigTag;
    public DigTag DigTag;
    public GameObject DigEffect;
    public GameObject FillEffect;
    public GameObject GoldVfx;
    public GameObject StoneVfx;
    public GameObject GemVfx;
    /// <summary>
    /// Audio event names that OnDigResourceUpdated posts for the matching resource.
    /// </summary>
    [AudioEvent] public string GoldAudio;
    [AudioEvent] public string StoneAudio;
    [AudioEvent] public string GemAudio;
    [AudioEvent] public string GoldVoice;
    [AudioEvent] public string StoneVoice;
    [AudioEvent] public string GemVoice;

	/// <summary>
	/// Marker for each real dig tag, keyed by cube position; CanTag passes its keys to the path
	/// check.
	/// </summary>
	private Dictionary<IntVector2,DigTag> m_tagObjects = new Dictionary<IntVector2, DigTag>();
    /// <summary>
    /// Tutorial markers are kept apart from real tags; TagCube and FillCube paths remove a tutorial
    /// marker when the player acts on that cube.
    /// </summary>
    private Dictionary<IntVector2, DigTag> m_tutorialTagObjects = new Dictionary<IntVector2, DigTag>();
    private DungeonLayout m_dungeonLayout;
    private JobManager m_jobManager;
    private Transform digTagParent;
    private DigTag m_selectedTag;
    private TutorialSequenceID m_currentDigTutorialSequence;
    /// <summary>
    /// -1 means no touch owns a drag. OnHold claims it only while it is negative and OnTouchEnded
    /// resets it. CanTag also uses it to show the no-workers message only when no drag is running.
    /// </summary>
    private int m_touchId = -1;
    /// <summary>
    /// Positions tagged since the last SendUpdateDigQueueMessage, which clears it.
    /// </summary>
    private List<IntVector2> m_updatedTagQueue = new List<IntVector2>();
    private TouchState m_touchState;
    /// <summary>
    /// Cubes tagged during the current hold and drag; if exactly one remains at touch end, it is
    /// selected as if tapped.
    /// </summary>
    private readonly List<DungeonCube> m_touchedCubes = new List<DungeonCube>();
    /// <summary>
    /// Stays null until the fill requirements are found met. Only true is cached, so a false result
    /// is checked again on the next read.
    /// </summary>
    private bool? m_cachedFillUnlocked;
    private BuildingData m_fillTrapData;

    /// <summary>
    /// Before Init loads the fill trap data, or while no player is loaded, this returns false
    /// without caching. Once the requirements pass it stays true, and Reinit does not clear it.
    /// </summary>
    public bool FillUnlocked
    {
        get
        {
            if (m_cachedFillUnlocked != null)
            {
                return (bool) m_cachedFillUnlocked;
            }
            if (GameManager.CurrentPlayer != null && m_fillTrapData != null &&
                m_fillTrapData.requirements.MeetsRequirements(GameManager.CurrentPlayer))
            {
                m_cachedFillUnlocked = true;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Runs before Start, so the player subscription exists before Init; until Init sets
    /// m_fillTrapData, FillUnlocked returns false.
    /// </summary>
    private void Awake ()
    {
        GameManager.DigController = this;
        RegisterForEvents(true);
        BuildUIController.HideDigInfo();
    }

    private void Start()
    {
        Init();
    }

    /// <summary>
    /// Caches the layout and job manager, and creates a "DigTags" parent for all markers under this
    /// object's transform, which is where Reinit looks for it by name. Saved tags are restored only
    /// in build mode.
    /// </summary>
    private void Init()
    {
        DungeonLayoutController layoutController = GetComponent<DungeonLayoutController>();
        m_dungeonLayout = layoutController.Layout;
        m_jobManager = GameManager.JobManager;
        digTagParent = new GameObject("DigTags").transform;
        digTagParent.parent = layoutController.transform;

        m_dungeonLayout.CubeStateChanged += CubeStateChanged;

        if (GameManager.DungeonData != null && GameManager.DungeonData.dig_tags != null && DkUtil.IsCurrentGameState<BuildModeState>())
        {
            foreach (var tag in GameManager.DungeonData.dig_tags)
            {
                // The layout indexer can return null for a saved position; such tags are skipped.
                DungeonCube cube = m_dungeonLayout[tag.position];
                if (cube != null)
                {
                    // Data origin keeps the restored job from being flagged as user input and
                    // starts no hint sequence.
                    TagCube(cube, tag, tag.DurationMS, DigTagOrigin.Data);
                }
            }
        }

        m_fillTrapData = GameManager.CoreData.GetBuildingData("trap_fill");
    }

    private void OnDestroy()
    {
        RegisterForEvents(false);
    }

    /// <summary>
    /// Only the first nonzero resource is used, checked as gold, then stone, then gems. For
    /// example, gold 5 and gems 2 plays only the gold effect and message. When all three are zero,
    /// no effect or message is shown, and audio and voice are posted as null.
    /// </summary>
    private void OnDigResourceUpdated(IntVector2 position, uint gold, uint stone, uint gems)
    {
        GameObject effect = null;
        string audio = null;
        string voice = null;
        string message = null;
        if (gold > 0)
        {
            effect = GoldVfx;
            audio = GoldAudio;
            voice = GoldVoice;
            message = StringTables.CenterScreenMessage.GetValue("DUG_GOLD_NOTIFICATION");
        }
        else if (stone > 0)
        {
            effect = StoneVfx;
            audio = StoneAudio;
            voice = StoneVoice;
            message = StringTables.CenterScreenMessage.GetValue("DUG_STONE_NOTIFICATION");
        }
        else if (gems > 0)
        {
            effect = GemVfx;
            audio = GemAudio;
            voice = GemVoice;
            message = StringTables.CenterScreenMessage.GetValue("DUG_GEMS_NOTIFICATION");
        }

        if (effect != null)
        {
            EffectController.Play(effect, position, EffectController.EffectPriority.DEFAULT);
        }

        if (message != null)
        {
            CenterScreenMessage.QueueCenterMessage(message, false);
        }

        AudioController.PostEvent(audio, position);
        AudioController.PostEvent(voice, 0.75f);
    }

	/// <summary>
	/// Destroys the old marker parent, drops every tag, selection and queued position, and then
	/// runs Init again. Init builds a new parent and restores the saved tags.
	/// </summary>
	private void Reinit()
	{
		Transform oldDigTags = transform.FindChild("DigTags");
		if (oldDigTags != null)
		{
			Destroy(oldDigTags.gameObject);
		}

		m_selectedTag = null;
		m_tagObjects.Clear();
        m_tutorialTagObjects.Clear();
		m_updatedTagQueue.Clear();
        m_touchState = TouchState.None;

		BuildUIController.HideDigInfo();

		Init();
	}

	/// <summary>
	/// Asks the job manager for a DigJob at the position, not m_tagObjects, so a cube counts as
	/// tagged as soon as its job exists.
	/// </summary>
	public bool IsCubeTagged(DungeonCube cube)
	{
		return m_jobManager.HasJobAtPosition<DigJob>(cube.Position);
	}

    /// <summary>
    /// The job manager decides whether the tag is new. When AddDigJob reports no change, no marker
    /// is made and false is returned.
    /// </summary>
    public bool TagCube(DungeonCube cube, DungeonData.DigTag tag = null, uint durationMS = 0, DigTagOrigin origin = DigTagOrigin.UserInput)
	{
	    bool changed = m_jobManager.AddDigJob(cube.Position, tag, durationMS, origin == DigTagOrigin.UserInput);
	    if (changed)
	    {
            GameObject digTagInstance = (GameObject)Instantiate(DigTag.gameObject);
            // Places the marker half a unit in on x and z and 1.05 up from the cube's position.
            digTagInstance.transform.position = cube.Position.ToVector3() + new Vector3(0.5f, 1.05f, 0.5f);
            digTagInstance.transform.parent = digTagParent;
            // Dictionary.Add throws if a marker is already stored for this position.
            m_tagObjects.Add(cube.Position, digTagInstance.GetComponent<DigTag>());

            // A real tag replaces any tutorial marker on the same cube, which can end the current
            // tutorial step.
            TutorialRemoveTag(cube.Position);

            if (origin == DigTagOrigin.UserInput)
            {
                TutorialController.StartDigHintSequence(cube);
            }

            return true;
	    }
        return false;
	}

	/// <summary>
	/// Does nothing when no marker exists at the position. The selected tag is deselected first so
	/// the dig info panel hides.
	/// </summary>
	private void RemoveTag(IntVector2 position, bool animate=true)
	{
		DigTag digTag = null;
		if (m_tagObjects.TryGetValue(position, out digTag))
		{
			if (digTag == m_selectedTag)
			{
                DeselectDigTag();
			}

			// With animation, the marker plays Tile_Out_01 and DestroyAfterAnimation removes it
			// later; otherwise it is destroyed at once.
			Animation tileAnimation = digTag.GetComponentInChildren<Animation>();
			if (animate && tileAnimation != null)
			{
				tileAnimation.Play("Tile_Out_01");
				digTag.gameObject.AddComponent<DestroyAfterAnimation>();
			}
			else
			{
				Destroy(digTag.gameObject);
			}

			m_tagObjects.Remove(position);

			// remove dig tag from player data as well
		    var digTagToRemove = GameManager.CurrentPlayer.Dungeon.dig_tags.Find(savedTag => savedTag.position == position);
		    if (digTagToRemove != null)
		    {
		        GameManager.CurrentPlayer.Dungeon.dig_tags.Remove(digTagToRemove);
		    }
		}
	}

    public bool CanCancelDig(IntVector2 pos)
    {
        return IsCubeTagged(GameManager.Layout[pos]);
    }

    /// <summary>
    /// Recursive flood fill that collects every tagged position connected to pos. The list doubles
    /// as the visited set, so each position is added once.
    /// </summary>
    private void GetTagClump(IntVector2 pos, List<IntVector2> tags)
    {
        if (IsCubeTagged(GameManager.Layout[pos]) && !tags.Contains(pos))
        {
            tags.Add(pos);
            foreach (DungeonCube cube in m_dungeonLayout.GetSurroundingCubes(pos))
            {
                GetTagClump(cube.Position, tags);
            }
        }
    }

    /// <summary>
    /// Only acts when a dig job exists here. It then reads m_tagObjects with the indexer, which
    /// throws KeyNotFoundException if that job has no marker.
    /// </summary>
    public void CancelDig(IntVector2 pos)
    {
        if (IsCubeTagged(GameManager.Layout[pos]))
        {
            DigTag digTag = m_tagObjects[pos];
            if (digTag == m_selectedTag)
            {
                DeselectDigTag();
            }

            RemoveTag(pos);
            SendCancelDigMessage(pos);

            // Cancels the completion notification that SendUpdateDigQueueMessage schedules for
            // hard rock and alt rock tiles.
            if (GameManager.Layout.Cubes[pos.x, pos.y].TileType == DungeonTileType.DTT_HARD_ROCK || GameManager.Layout.Cubes[pos.x, pos.y].TileType == DungeonTileType.DTT_ALT_ROCK)
                NotificationController.CancelRockDigComplete(pos);
        }
    }

    /// <summary>
    /// Copies the tagged positions into a new array, in dictionary enumeration order.
    /// </summary>
    public IntVector2[] GetDigTagLocations()
    {
        IntVector2[] digTagTiles = new IntVector2[m_tagObjects.Count];
        int count = 0;
        foreach (IntVector2 tagTile in m_tagObjects.Keys)
        {
            digTagTiles[count++] = tagTile;
        }

        return digTagTiles;
    }

    public bool HasDigTagSelected()
    {
        return m_selectedTag != null;
    }

    public void DeselectDigTag()
    {
        if (m_selectedTag == null)
            return;

        m_selectedTag.SetSelected(false);
        m_selectedTag = null;
        BuildUIController.HideDigInfo();
    }

    /// <summary>
    /// While the build cursor is active, a tap here only cancels the cursor and selects nothing.
    /// </summary>
    public void SelectDigTag( IntVector2 pos)
    {
        if(GameManager.BuildManager.BuildCursor.Active)
        {
            GameManager.BuildManager.CursorCancelClicked();
            return;
        }
        
        GameManager.BuildController.SelectBuilding(null);

        DigTag tappedTag;
        if (!m_tagObjects.TryGetValue(pos, out tappedTag))
            return;

        // Tapping the tag that is already selected changes nothing.
        if (m_selectedTag == tappedTag)
            return;

        if (m_selectedTag != null)
            m_selectedTag.SetSelected(false);

        m_selectedTag = tappedTag;
        m_selectedTag.SetSelected(true);
        Job job = GameManager.JobManager.GetJobAt(pos);
        BuildUIController.ShowDigInfo(job);
    }

    /// <summary>
    /// Reacts only to cubes with AudioHack set, and clears the flag so each flagged change is
    /// handled once. A cube that is now flat has been dug out, so its marker is dropped without
    /// animation.
    /// </summary>
    public void CubeStateChanged(DungeonCube cube)
    {
        if (!cube.AudioHack)
            return;

        cube.AudioHack = false;
        if (cube.IsFlat)
        {
            RemoveTag(cube.Position, false);
            if (m_currentDigTutorialSequence != TutorialSequenceID.TUTORIAL_NONE)
            {
                TryEndDigTutorial();
            }
        }
    }

	/// <summary>
	/// Handles only raised cubes. Tapping a tagged cube selects its tag; otherwise the cube is
	/// tagged if CanTag allows it, and the new tag becomes the selection. A tap on a flat cube or
	/// on nothing is left unhandled and clears the selection.
	/// </summary>
	public override bool OnTap (int touchId, Vector2 screenPos)
	{
		bool handled = false;
		DungeonCube cube = InputController.GetCubeFromScreenPos(screenPos);

		if ((cube != null) && !cube.IsFlat)
		{
            if( IsCubeTagged(cube))
            {
                SelectDigTag(cube.Position);
                return true;
            }

		    var changed = false;
		    if( CanTag(cube))
		    {
				changed = TagCube(cube);

                m_touchState = TouchState.DigTag;

                AudioController.PostEvent(AudioController.UiInteraction.CubeTagged, cube.Position);
				AudioController.PostEvent(AudioController.Voice.KeepBusy);
			}

			if (m_selectedTag != null)
			{
				m_selectedTag.SetSelected(false);
				m_selectedTag = null;
			}	

			if (changed)
			{
				DigTag digTag;
				if (m_tagObjects.TryGetValue(cube.Position, out digTag))
				{
				    m_selectedTag = digTag;
				    m_selectedTag.SetSelected(true);

					Job job = GameManager.JobManager.GetJobAt(cube.Position);
					// The lambda keeps this job; TryShowDigInfoOnJobStart shows the info only if
					// this tag is still the selection when the job starts.
					job.OnJobStartDelegate += () => TryShowDigInfoOnJobStart(job);
                    m_updatedTagQueue.Add(cube.Position);
                    // Sent while m_touchState is still DigTag so new_value is true; resetting the
                    // state first would send false.
                    SendUpdateDigQueueMessage();
                    m_touchState = TouchState.None;
				}
				
			}
			else
			{
				// Reached when the cube was not newly tagged, for example when CanTag refused it.
				BuildUIController.HideDigInfo();
			}
			
			handled = true;
        }

		if (!handled)
		{
			DeselectDigTag();
		}

		return handled;
	}

    /// <summary>
    /// Ignores a new hold while another touch owns the drag or the build cursor is active. A raised
    /// cube that can be tagged starts a DigTag drag. A flat cube starts a Fill drag when fill is
    /// unlocked and CanFill passes. Holding a cube that is already tagged claims the touch but
    /// leaves m_touchState as it was.
    /// </summary>
    public override bool OnHold(int touchId, Vector2 screenPos)
    {
        bool handled = false;
        if (m_touchId < 0)
        {
            if (!GameManager.BuildManager.BuildCursor.Active)
            {
                DungeonCube cube = InputController.GetCubeFromScreenPos(screenPos);

                if (cube != null)
                {
                    if (!cube.IsFlat && CanTag(cube))
                    {
                        m_touchId = touchId;
                        bool changed = false;
                        if (!IsCubeTagged(cube))
                        {
                            changed = TagCube(cube);

                            m_touchState = TouchState.DigTag;

                            GameManager.BuildController.SelectBuilding(null);

                            AudioController.PostEvent(AudioController.UiInteraction.CubeTagged, cube.Position);
                            AudioController.PostEvent(AudioController.Voice.KeepBusy);

                            m_touchedCubes.Add(cube);
                        }

                        if (changed)
                        {
                            m_updatedTagQueue.Add(cube.Position);
                            // Sends at once, so the first tag of a drag reaches the server without
                            // waiting for the touch to end.
                            SendUpdateDigQueueMessage();
                        }

                        handled = true;
                    }
                    else if (cube.IsFlat && FillUnlocked && GameManager.BuildManager != null && !GameManager.BuildManager.IsBuildCursorActive)
                    {
                        string error;
                        if (CanFill(cube, out error))
                        {
                            if (m_tutorialTagObjects.ContainsKey(cube.Position))
                            {
                                TutorialRemoveTag(cube.Position);
                            }

                            m_touchId = touchId;
                            m_touchState = TouchState.Fill;
                            FillCube(cube);
                            handled = true;
                        }
                        else if (!string.IsNullOrEmpty(error))
                        {
                            CenterScreenMessage.QueueCenterMessage(error, AudioController.VoiceError.ErrorGeneric, false);
                        }
                    }
                }
            }
        }
        return handled;
    }

	/// <summary>
	/// Acts only for the touch that OnHold claimed, and consumes it even when no cube is under the
	/// finger. In DigTag mode, each raised cube crossed that is untagged and taggable is tagged and
	/// sent at once. In Fill mode, each flat cube crossed that CanFill allows is filled.
	/// </summary>
	public override bool OnTouchMoved(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove)
	{
		bool handled = false;
		if (touchId == m_touchId)
		{
			DungeonCube cube = InputController.GetCubeFromScreenPos(screenPos);
			if (cube != null )
			{
                if ( m_touchState == TouchState.DigTag || m_touchState == TouchState.DigUntag)
				{
				    if (!cube.IsFlat && CanTag(cube))
				    {
				        bool tagMode = m_touchState == TouchState.DigTag;
                        if (IsCubeTagged(cube) != tagMode)
                        {
                            bool changed = false;
                            if (tagMode)
                            {
                                changed = TagCube(cube);
                                // Each cube added here pushes m_touchedCubes past one, so a drag
                                // over several cubes does not select a tag on release.
                                m_touchedCubes.Add(cube);
                            }

                            if (changed)
                            {
                                if (tagMode)
                                {
                                    AudioController.PostEvent(AudioController.UiInteraction.CubeTagged, cube.Position);
                                    AudioController.PostEvent(AudioController.Voice.KeepBusy);
                                }

                                m_updatedTagQueue.Add(cube.Position);
                                SendUpdateDigQueueMessage();
                            }
                        }
				    }
				}
				else if (m_touchState == TouchState.Fill && cube.IsFlat && FillUnlocked && CanFill(cube))
				{
                    if (GameManager.BuildManager != null && !GameManager.BuildManager.IsBuildCursorActive)
                    {
                        FillCube(cube);
                    }
                }
			}
			handled = true;
		}
		return handled;
	}

	/// <summary>
	/// Flushes any queued positions while m_touchState still names the gesture, so new_value
	/// matches it. A hold that tagged exactly one cube then selects that tag, as a tap would.
	/// </summary>
	public override void OnTouchEnded(int touchId)
	{
		if (touchId == m_touchId)
		{
		    m_touchId = -1;
			if (m_updatedTagQueue.Count > 0)
			{
                // in abort cases, we send no tag message. but only send a tag message
                //  if we actually updated it, so actually check for that.
                SendUpdateDigQueueMessage();
			}
		    if (m_touchedCubes.Count == 1)
		    {
                // we tapped and not something else
		        SelectDigTag(m_touchedCubes[0].Position);
		    }
            m_touchedCubes.Clear();
            m_touchState = TouchState.None;
		}
	}

    /// <summary>
    /// Unsubscribes from whatever GameManager.CurrentPlayer is at call time, then subscribes to the
    /// received player; RegisterForEvents passes null to only unsubscribe.
    /// </summary>
    private void OnPlayerReceived(PlayerData player)
    {
        if (GameManager.CurrentPlayer != null)
        {
            GameManager.CurrentPlayer.DigResourceUpdated -= OnDigResourceUpdated;
        }

        if (player != null)
        {
            player.DigResourceUpdated += OnDigResourceUpdated;
        }
    }

	private void TryShowDigInfoOnJobStart(Job job)
	{
		DigTag digTag = null;
		if (m_tagObjects.TryGetValue(job.Position, out digTag))
		{
			if (digTag == m_selectedTag) // if player has moved tag previous to job start
			{
				BuildUIController.ShowDigInfo(job);
			}
		}
	}

	/// <summary>
	/// True only when a claimable building of tier 0 stands at pos.
	/// </summary>
	private bool UnclaimedSpot(IntVector2 pos)
	{
		Building building = GameManager.Layout.GetBuildingAt(pos);
        return building != null && building.IsTypeClaimable && building.Tier == 0;
    }

    /// <summary>
    /// Checks run in this order. Immutable cubes are refused. The job count reaching the worker
    /// count is refused, for example 3 jobs with 3 workers. Raised building walls are refused, then
    /// cubes the main tutorial forbids. Last, the large path grid must find a path from the dungeon
    /// heart's tile to this cube.
    /// </summary>
    private bool CanTag(DungeonCube cube)
    {
		if (!cube.IsMutable)
			return false;

		// During a drag this refusal stays silent, so crossing many cubes does not queue one
		// message per cube.
		if (m_jobManager.Count >= GameManager.JobManager.TotalWorkers)
        {
            if (m_touchId < 0)
            {
                CenterScreenMessage.QueueCenterMessage(StringTables.CenterScreenMessage.GetValue("NO_WORKERS_AVAILABLE"), AudioController.VoiceError.NoWorkers, false);
            }
            return false;
        }
        
        if (cube.BuildingWallType == BuildingWallType.RaisedBuilding)
            return false;
        
        if (DkUtil.InMainTutorial)
        {
            TutorialController tutorialController = TutorialController.Instance;
            if (!tutorialController.IsDiggable(m_currentDigTutorialSequence, cube.Position))
                return false;
        }

        //check for tiles diggable for requirement use
        List<IntVector2> diggable = new List<IntVector2>(m_tagObjects.Keys);
        if ( !m_dungeonLayout.LargePathGrid.HasPathWithOverrides(m_dungeonLayout.GetDungeonHeart().Tile, cube.Position, true, diggable.ToArray(), new IntVector2[0]))
        {
            return false;
        }
        return true;
    }

    public bool CanFill(DungeonCube cube)
    {
        string error;
        return CanFill(cube, out error);
    }

    /// <summary>
    /// error stays empty unless filling would break a path between neighbours. First the cube must
    /// be flat, mutable, free of buildings and allowed by the tutorial. Then neighbours that are
    /// passable, obstructed, or hold a non-passable building whose type lacks "barrier" are
    /// counted. All other neighbours are removed from the list.
    /// </summary>
    public bool CanFill(DungeonCube cube, out string error)
    {
        error = string.Empty;
        if (cube.ContainsBuilding || !cube.IsFlat || !cube.IsMutable)
        {
            return false;
        }

        if (DkUtil.InMainTutorial)
        {
            TutorialController tutorialController = TutorialController.Instance;
            if (!tutorialController.IsFillable(m_currentDigTutorialSequence, cube.Position))
                return false;
        }

        var passableNeighbors = 0;
        List<DungeonCube> surroundingCubes = m_dungeonLayout.GetSurroundingCubes(cube.Position, false);

        // Walks backward so RemoveAt does not shift entries that have not been checked yet.
        for (var c = surroundingCubes.Count - 1; c >= 0; c--)
        {
            bool barrier = false;
            Building b = GameManager.Layout.GetBuildingAt(surroundingCubes[c].Position);
            if (b != null && b.FloorType == BuildingFloorType.BFT_NOT_PASSABLE && !b.Type.Contains("barrier"))
            {
                barrier = true;
            }

            if (surroundingCubes[c].IsPassable || surroundingCubes[c].ContainsObstruction || barrier)
            {
                passableNeighbors++;
            }
            else
            {
                surroundingCubes.RemoveAt(c);
            }
        }

        // With zero or one counted neighbour there is no pair to connect, so the fill is allowed
        // without path queries.
        if (passableNeighbors > 1)
        {
            // check to make sure that in this state, creatures can still path between surrounding cubes
            DungeonPathGrid scratchPathGrid = m_dungeonLayout.GetPathGrid();

            // Reused for every pair. Both endpoints go in the first override list, and the filled
            // cube goes in the second. Each pair is checked once, so 4 neighbours make 6 queries,
            // and the first pair without a path refuses the fill.
            IntVector2[] startingOverrides = new IntVector2[2];
            for (var startIndex = 0; startIndex < surroundingCubes.Count; startIndex++)
            {
                for (var endIndex = startIndex + 1; endIndex < surroundingCubes.Count; endIndex++)
                {
                    startingOverrides[0] = surroundingCubes[startIndex].Position;
                    startingOverrides[1] = surroundingCubes[endIndex].Position;

                    if (!scratchPathGrid.HasPathWithOverrides(surroundingCubes[startIndex].Position, surroundingCubes[endIndex].Position, true, startingOverrides, new IntVector2[] { cube.Position }))
                    {
                        if (StringTables.CenterScreenMessage.HasValue("FILL_IN_BLOCKS_PATH"))
                            error = StringTables.CenterScreenMessage.GetValue("FILL_IN_BLOCKS_PATH");
                        return false;
                    }
                }
            }
        }

        return true;
    }

	/// <summary>
	/// A creature that holds a job is left where it is.
	/// </summary>
	private bool CanMoveCreature(Creature creature)
	{
        if (m_jobManager.FindJobByCreature(creature) != null)
            return false;

		return true;
	}

    /// <summary>
    /// Each creature on the cube that has no job moves to the first passable neighbour in
    /// GetSurroundingCubes order; it stays if none is passable. Every creature in the dungeon
    /// without a job is then stopped before the cube is raised and the server is told.
    /// </summary>
    public void FillCube(DungeonCube cube)
    {
		List<Creature> creaturesToMove = m_dungeonLayout.CreatureGrid.GetCreaturesAt(cube.Position);
        if (creaturesToMove != null)
        {
			// Walks the list backward, from the last creature to the first.
			for (int i = creaturesToMove.Count-1; i >= 0; --i)
			{
				Creature creature = creaturesToMove[i];

				if (CanMoveCreature(creature))
				{
					foreach (var neighbor in m_dungeonLayout.GetSurroundingCubes(cube.Position))
					{
						if (neighbor.IsPassable)
						{
                            // just set creature tile, since CreatureGrid is keyed from creature information and this also does pathing changes
                            creature.Tile = neighbor.Position;
							break;
						}
					}
				}
			}
        }

		foreach (Creature creature in GameManager.CreatureManager.Creatures)
		{
			if (m_jobManager.FindJobByCreature(creature) == null)
			{
				creature.StopMoving(0);
			}
		}

        m_dungeonLayout.RaiseCube(cube.Position);

        AudioController.PostEvent(AudioController.UiInteraction.CubeFilled, cube.Position);

        SendCubeFilledMessage(cube.Position);
            
        if( TutorialController.Instance != null )
            TutorialController.Instance.StartFillHintSequence();
    }

    /// <summary>
    /// new_value is true only in DigTag state. The queued positions are copied as Coordinates and
    /// sent in one message. Hard rock and alt rock tiles then get completion notifications
    /// scheduled, and the queue is cleared so each position is sent once.
    /// </summary>
    private void SendUpdateDigQueueMessage()
    {
        UpdateDigQueue message = new UpdateDigQueue();
        message.new_value = m_touchState == TouchState.DigTag;
        message.cube_positions.Capacity = m_updatedTagQueue.Count;
        foreach (IntVector2 entry in m_updatedTagQueue)
        {
            Coordinates coords = new Coordinates();
            coords.x = entry.x;
            coords.y = entry.y;
            message.cube_positions.Add(coords);
        }

        ClientNet.SendMessageToUEP(MessageType.MsgType_UpdateDigQueue, message);

        foreach (var cube in m_updatedTagQueue)
        {
            if (GameManager.Layout.Cubes[cube.x, cube.y].TileType == DungeonTileType.DTT_HARD_ROCK)
            {
                NotificationController.ScheduleHardRockDigComplete(cube);
            }
            else if (GameManager.Layout.Cubes[cube.x, cube.y].TileType == DungeonTileType.DTT_ALT_ROCK)
            {
                NotificationController.ScheduleMedRockDigComplete(cube);
            }
        }

        m_updatedTagQueue.Clear();
    }

    private void SendCubeFilledMessage(IntVector2 pos)
    {
        CubeFilled message = new CubeFilled();
        message.cube_position = new Coordinates();
        message.cube_position.x = pos.x;
        message.cube_position.y = pos.y;

        ClientNet.SendMessageToUEP(MessageType.MsgType_CubeFilled, message);
    }


    private void SendCancelDigMessage(IntVector2 pos)
    {
        CubeDigCanceled message = new CubeDigCanceled();
        message.cube_position = new Coordinates();
        message.cube_position.x = pos.x;
        message.cube_position.y = pos.y;

        ClientNet.SendMessageToUEP(MessageType.MsgType_CubeDigCanceled, message);
    }

    /// <summary>
    /// On register, the current player is applied at once so resource updates are heard even if the
    /// player arrived earlier. On unregister, null drops that subscription.
    /// </summary>
    private void RegisterForEvents(bool isRegister)
    {
        if (isRegister)
        {
            ClientNet.OnPlayerReceived += OnPlayerReceived;
            OnPlayerReceived(GameManager.CurrentPlayer);
        }
        else
        {
            ClientNet.OnPlayerReceived -= OnPlayerReceived;
            OnPlayerReceived(null);
        }
    }

    /// <summary>
    /// Skips a position that already has a tutorial marker, a flat cube, or a cube that already has
    /// a real tag. verticalOffset lifts the marker above the normal height.
    /// </summary>
    public void TutorialTagCube(IntVector2 pos, float verticalOffset = 0f)
    {
        if (m_tutorialTagObjects.ContainsKey(pos))
            return;

        DungeonCube cube = m_dungeonLayout[pos];
        if (cube.IsFlat || IsCubeTagged(cube))
            return;

        GameObject digTagInstance = (GameObject)Instantiate(TutorialDigTag.gameObject);
        digTagInstance.transform.position = cube.Position.ToVector3() + new Vector3(0.5f, 1.05f + verticalOffset, 0.5f);
        digTagInstance.transform.parent = digTagParent;
        m_tutorialTagObjects.Add(cube.Position, digTagInstance.GetComponent<DigTag>());
    }

    /// <summary>
    /// Destroys every tutorial marker without calling TryEndDigTutorial.
    /// </summary>
    public void RemoveAllTutorialTags()
    {
        foreach (var tutorialTag in m_tutorialTagObjects.Values)
        {
            Destroy(tutorialTag.gameObject);
        }
        m_tutorialTagObjects.Clear();
    }

    /// <summary>
    /// After removing a marker, checks whether the active tutorial sequence is now complete.
    /// </summary>
    private void TutorialRemoveTag(IntVector2 position)
    {
        DigTag digTag = null;
        if (m_tutorialTagObjects.TryGetValue(position, out digTag))
        {
            Destroy(digTag.gameObject);
            m_tutorialTagObjects.Remove(position);

            if (m_currentDigTutorialSequence != TutorialSequenceID.TUTORIAL_NONE)
            {
                TryEndDigTutorial();
            }
        }
    }

    /// <summary>
    /// Records the sequence even when it returns false. For the dig and fill types, it marks each
    /// listed tile that is still raised, or every listed tile for FillTiles, and returns true only
    /// if a marker exists. For AccelerateDig, it returns true if any listed tile is still raised
    /// and makes no markers.
    /// </summary>
    public bool StartDigTutorial(TutorialSequenceID sequence)
    {
        m_currentDigTutorialSequence = sequence;

        var tutorialController = TutorialController.Instance;
        TutorialType tutorialType = tutorialController.GetTutorialType(m_currentDigTutorialSequence);

        if (tutorialType == TutorialType.DigTilesStart || tutorialType == TutorialType.DigTiles || tutorialType == TutorialType.FillTiles)
        {
            IntVector2[] tilesToDig = tutorialController.GetDiggableTiles(m_currentDigTutorialSequence);

            for (int i = 0; i < tilesToDig.Length; ++i)
            {
                if (!m_dungeonLayout[tilesToDig[i]].IsFlat || tutorialType == TutorialType.FillTiles)
                {
                    TutorialTagCube(tilesToDig[i]);
                }
            }

            if (m_tutorialTagObjects.Count > 0)
            {
                return true;
            }
        }
        else if (tutorialType == TutorialType.AccelerateDig)
        {
            IntVector2[] tilesToDig = tutorialController.GetDiggableTiles(m_currentDigTutorialSequence);

            for (int i = 0; i < tilesToDig.Length; ++i)
            {
                if (!m_dungeonLayout[tilesToDig[i]].IsFlat)
                    return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the active sequence whatever sequence is passed, so CubeStateChanged and
    /// TutorialRemoveTag stop calling TryEndDigTutorial.
    /// </summary>
    public void EndDigTutorial(TutorialSequenceID sequence)
    {
        m_currentDigTutorialSequence = TutorialSequenceID.TUTORIAL_NONE;
    }

    /// <summary>
    /// DigTilesStart and FillTiles end when no tutorial markers remain. DigTiles and AccelerateDig
    /// end only when every listed tile is flat; for example, with 3 tiles listed and 2 dug, this
    /// returns early at the third.
    /// </summary>
    private void TryEndDigTutorial()
    {
        var tutorialController = TutorialController.Instance;
        TutorialType tutorialType = tutorialController.GetTutorialType(m_currentDigTutorialSequence);

        if (tutorialType == TutorialType.DigTilesStart)
        {
            if (m_tutorialTagObjects.Count == 0)
            {
                tutorialController.EndCurrentTutorialSequence(TutorialController.EndTutorialSequenceType.NORMAL);
            }
        }
        else if (tutorialType == TutorialType.DigTiles || tutorialType == TutorialType.AccelerateDig)
        {
            IntVector2[] tilesToDig = tutorialController.GetDiggableTiles(m_currentDigTutorialSequence);
            for (int i = 0; i < tilesToDig.Length; ++i)
            {
                if (!m_dungeonLayout[tilesToDig[i]].IsFlat)
                    return;
            }

            tutorialController.EndCurrentTutorialSequence(TutorialController.EndTutorialSequenceType.NORMAL);
        }
        else if (tutorialType == TutorialType.FillTiles && m_tutorialTagObjects.Count == 0)
        {
            tutorialController.EndCurrentTutorialSequence(TutorialController.EndTutorialSequenceType.NORMAL);
        }
    }
}
