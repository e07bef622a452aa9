/*
 * Shows a player's guild emblem, or an empty-guild placeholder, each time the object is enabled.
 * Unity runs Awake before OnEnable, so the check below sees the guild data Awake just loaded into
 * GameManager.
 */
using UnityEngine;

public class RaidGuildIcon : MonoBehaviour {
	public enum Source {
		Player,
		EnemyPlayer,
	}
	
	public UISprite Icon;
	public UISprite Banner;
	public UISprite BoneIcon;
	public UISprite EmptyGuildIcon;
	public Source IconSource;
	
	private void Awake() {
		GameManager.GuildClientData = GuildClientData.Load();
	}

	private void OnEnable() {
		// Player reads the local player; EnemyPlayer reads the PvP opponent.
		PlayerData player = (IconSource == Source.Player) ? GameManager.CurrentPlayer : GameManager.PvpPlayer;

		if( GameManager.GuildClientData != null && player != null && !string.IsNullOrEmpty( player.guild_name ) ) {
			EmptyGuildIcon.gameObject.SetActive( false );
			DkUtil.SetupGuildIcon( player.guild_icon, Icon, Banner );
  	} else {
			Icon.gameObject.SetActive(false);
			Banner.gameObject.SetActive(false);
			BoneIcon.gameObject.SetActive(false);
			EmptyGuildIcon.gameObject.SetActive( true );
  	}
	}
}
