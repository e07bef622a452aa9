/*
 * Routes touch input to the active spell and holds inspector-set effect and audio options for each
 * spell. The most recently awakened instance is exposed through Instance. Each input override
 * wraps its call in a delegate for HandleSpellEvent. That method offers the call first to the
 * active spell, then to each of its behaviors that listens for input, and stops at the first one
 * that reports the event handled. During replays nothing is routed.
 */
using System;
using UnityEngine;

public class SpellsController : InputListener
{
	[Serializable]
	public class CluckOffOptions
	{
		public GameObject TapEffectPrefab;
		[AudioEvent]
		public string TapAudio;
	}

	[Serializable]
	public class ChainLightningOptions
	{
		public GameObject FingerPrefab;
		public GameObject LightningPrefab;
		public Color TagTint;
		[AudioEvent]
		public string TouchAudioLoop;
		[AudioEvent]
		public string TargetTaggedAudio;
		[AudioEvent]
		public string TargetStruckAudio;
	}

	[Serializable]
	public class DragonFireOptions
	{
		public GameObject DragonEffectPrefab;
		[AudioEvent]
		public string TouchAudioLoop;
	}

	[Serializable]
	public class DisableTrapsOptions
	{
		public GameObject TapEffectPrefab;
		[AudioEvent]
		public string TapAudio;
	}

	[Serializable]
	public class BombWallOptions
	{
		public DigTag BombDigTag;
		public GameObject BombEffectPrefab;
		[AudioEvent]
		public string TapAudio;
	}

	public CluckOffOptions CluckOff;
	public ChainLightningOptions ChainLightning;
	public DragonFireOptions DragonFire;
	public DisableTrapsOptions DisableTraps;
	public BombWallOptions BombWall;

    public static SpellsController Instance { get; private set; }

	private void Awake()
	{
	    Instance = this;
	}

    public override bool OnTouchBegan(int touchId, Vector2 screenPos)
    {
        return HandleSpellEvent(x => x.OnTouchBegan(touchId, screenPos));
    }

    public override bool OnTouchContinued(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove)
    {
        return HandleSpellEvent(x => x.OnTouchContinued(touchId, screenPos, delta, firstMove));
    }

	public override bool OnTouchMoved(int touchId, Vector2 screenPos, Vector2 delta, bool firstMove)
	{
		return HandleSpellEvent(x=>x.OnTouchMoved(touchId, screenPos, delta, firstMove));
	}

    public override void OnTouchEnded(int touchId)
    {
        // Returning false makes the ended touch reach the spell and every input-listening
        // behavior, not just the first.
        HandleSpellEvent(x =>
        {
            x.OnTouchEnded(touchId);
            return false;
        });
    }

	public override bool OnTap( int touchId, Vector2 screenPos )
	{
        return HandleSpellEvent(x => x.OnTap(touchId, screenPos));
	}

	public override bool OnHold( int touchId, Vector2 screenPos )
	{
        return HandleSpellEvent(x => x.OnHold(touchId, screenPos));
	}

    /// <summary>
    /// Returns true once a listener consumes the event. Returns false during a replay, with no
    /// active spell, or when no listener consumes it.
    /// </summary>
    private bool HandleSpellEvent(Func<IInputListener, bool> spellEvent)
    {
        if (DkUtil.IsCurrentGameState<PvpReplayState>())
            return false;

        if (GameManager.Spellbook.ActiveSpell != null)
        {
            if (spellEvent(GameManager.Spellbook.ActiveSpell))
                return true;

            // Behaviors that don't implement IInputListener are skipped.
            foreach (BehaviorBase behavior in GameManager.Spellbook.ActiveSpell.Behaviors)
            {
                var inputBehavior = behavior as IInputListener;
                if (inputBehavior != null)
                {
                    if (spellEvent(inputBehavior))
                        return true;
                } 
            }
        }

        return false;
    }
}
