using Newtonsoft.Json;
using UnityEngine;

// The guild display data the client ships with (Resources/guild_client_data), loaded once; null when the asset is missing.
public class GuildClientData {
	private const string c_RESOURCE_PATH = "guild_client_data";
	private static GuildClientData s_loaded;

	public static GuildClientData Load() {
		if( s_loaded == null ) {
			TextAsset asset = Resources.Load( c_RESOURCE_PATH ) as TextAsset;
			if( asset != null ) {
				s_loaded = JsonConvert.DeserializeObject<GuildClientData>( asset.text );
			}
		}
		return s_loaded;
	}
}
