/*
 * Loads per-dungeon ambient color lists for PvE raids from the bundled ambient_colors JSON the
 * first time either getter is called, then caches the result in a static field. A custom converter
 * reads a duration in seconds and, for each PvE name, a list of color lists with one list per
 * dungeon index. Each number is turned into a Color through NGUIMath.IntToColor.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

public class PVEAmbientColorManager {
	[JsonConverter(typeof(PVEPlayerAmbientColorDataConverter))]
	class PVEPlayerAmbientColorData {
		public Dictionary<string, List<PVEDungeonAmbientColorSet>> m_pveDungeonColorSets = new Dictionary<string, List<PVEDungeonAmbientColorSet>>();
		/// <summary>
		/// This default is kept when the JSON has no valid duration_s.
		/// </summary>
		public float m_colorDurationS = 1.0f;
	}
	class PVEDungeonAmbientColorSet {
		public List<Color> m_colors = new List<Color>();
	}

	static PVEPlayerAmbientColorData colorData = null;

	public static Color[] GetDungeonColorSet(string pveName, int dungeon) {
		if(colorData == null) {
			LoadColorData();
		}

		// An unknown PvE name or a dungeon index past the end of the list returns an empty array;
		// otherwise a new array copy of that dungeon's colors is returned.
		if(colorData.m_pveDungeonColorSets.ContainsKey(pveName) && colorData.m_pveDungeonColorSets[pveName].Count > dungeon) {
			return colorData.m_pveDungeonColorSets[pveName][dungeon].m_colors.ToArray();
		}

		return new Color[0];
	}

	public static float GetDungeonColorDuration() {
		if(colorData == null) {
			LoadColorData();
		}

		return colorData.m_colorDurationS;
	}

	static void LoadColorData() {
		TextAsset colorJSON = BundleManager.LoadPVEData("ambient_colors");
		colorData = JsonConvert.DeserializeObject<PVEPlayerAmbientColorData>(colorJSON.text);
	}

	class PVEPlayerAmbientColorDataConverter : JsonConverter {
		public override bool CanConvert(Type objectType) {
			return objectType == typeof(PVEPlayerAmbientColorData);
		}
		
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
			serializer.ObjectCreationHandling = ObjectCreationHandling.Replace;
			PVEPlayerAmbientColorData data = new PVEPlayerAmbientColorData();

			while(reader.Read() && reader.TokenType != JsonToken.EndObject) {
				if(reader.TokenType == JsonToken.PropertyName) {
					if(reader.Value.ToString() == "duration_s") {
						reader.Read();
						if(reader.TokenType == JsonToken.Float || reader.TokenType == JsonToken.Integer) {
							float d = Convert.ToSingle(reader.Value);
							// Negative or infinite durations are skipped, keeping the default of 1
							// second.
							if(d < 0.0f) { continue; }
							if(float.IsInfinity(d)) { continue; }
							data.m_colorDurationS = d;
						}
					}
					else if(reader.Value.ToString() == "color_sets") {
						// color_sets is an object mapping PvE names to arrays; this loop ends at
						// that object's closing brace.
						while(reader.Read() && reader.TokenType != JsonToken.EndObject) {
							if(reader.TokenType == JsonToken.PropertyName) {
								string pveKey = reader.Value.ToString();
								data.m_pveDungeonColorSets[pveKey] = new List<PVEDungeonAmbientColorSet>();
								int i = 0;
								reader.Read(); // the list's own StartArray: the loop below reads its dungeon sets
								
								while (reader.Read() && reader.TokenType != JsonToken.EndArray) {
									// Each inner array becomes one dungeon's set in order, so
									// dungeon index N is the Nth inner array.
									data.m_pveDungeonColorSets[pveKey].Add(new PVEDungeonAmbientColorSet());
									if(reader.TokenType == JsonToken.StartArray) {
										while(reader.TokenType != JsonToken.EndArray) {
											reader.Read();
											// Null-valued tokens such as the array start and end
											// are skipped; each number is read as a long and
											// narrowed to int before conversion.
											if(reader.Value != null) { data.m_pveDungeonColorSets[pveKey][i].m_colors.Add(NGUIMath.IntToColor((int)(long)reader.Value)); }
										}
										++i;
									}
								}
							}
						}
					}
				}
			}

			return data;
		}
		
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) { }
	}
}
