/*
 * Holds what a resupply would restore (army and guild creature counts, mana, the active and
 * captured immortal) together with its gem cost and discount. CreateFromJSON parses a JSON object
 * into it, and ToString prints it for logging. Parsing fills a new instance key by key, so any
 * field whose key is absent keeps its default: zero, null, or an empty dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;

public class ResupplyData
{
	public UInt32 gem_cost;
	public UInt32 gem_discount;
	public UInt32 mana;
	public string active_immortal;
	public ArmyData.CapturedImmortal captured_immortal;
	public Dictionary<string, UInt32> army_creatures = new Dictionary<string, UInt32>();
	public Dictionary<string, UInt32> guild_creatures = new Dictionary<string, UInt32>();

	/// <summary>
	/// Produces one line such as "gem_cost: [5], gem_discount: [0], mana: [200], ..." followed by
	/// army entries and then guild entries as [name:count]. Every entry ends with a comma and
	/// space, and the two creature groups carry no label, so they read as one run.
	/// </summary>
	public override string ToString()
	{
		StringBuilder builder = new StringBuilder();

		builder.AppendFormat( "gem_cost: [{0}], ", gem_cost );
		builder.AppendFormat( "gem_discount: [{0}], ", gem_discount );
		builder.AppendFormat( "mana: [{0}], ", mana );
		builder.AppendFormat( "active_immortal: [{0}], ", active_immortal );
		builder.AppendFormat( "captured_immortal: [{0}], ", captured_immortal != null ? captured_immortal.immortal_type : "NULL" );

		foreach (KeyValuePair<string, UInt32> kvp in army_creatures )
		{
			builder.AppendFormat( "[{0}:{1}], ", kvp.Key, kvp.Value );
		}

		foreach (KeyValuePair<string, UInt32> kvp in guild_creatures )
		{
			builder.AppendFormat( "[{0}:{1}], ", kvp.Key, kvp.Value );
		}

		return builder.ToString();
	}

	public static ResupplyData CreateFromJSON(string json)
	{
		ResupplyData resupplyData = new ResupplyData();

		SimpleJson.JsonObject jsonData = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>(json);
		// Top-level keys match case-insensitively and unknown keys are skipped. Convert.ToUInt32
		// throws OverflowException for a negative number or one above UInt32.MaxValue.
		foreach( KeyValuePair<string, object> data in jsonData )
		{
			if ( data.Key.Equals( "gem_cost", StringComparison.OrdinalIgnoreCase ) )
			{
				resupplyData.gem_cost = Convert.ToUInt32( data.Value );
			}
			else if ( data.Key.Equals( "gem_discount", StringComparison.OrdinalIgnoreCase ) )
			{
				resupplyData.gem_discount = Convert.ToUInt32( data.Value );
			}
			else if ( data.Key.Equals( "mana", StringComparison.OrdinalIgnoreCase ) )
			{
				resupplyData.mana = Convert.ToUInt32( data.Value );
			}
			else if ( data.Key.Equals( "active_immortal", StringComparison.OrdinalIgnoreCase ) )
			{
				resupplyData.active_immortal = data.Value != null ? data.Value.ToString() : null;
			}
			else if ( data.Key.Equals( "captured_immortal", StringComparison.OrdinalIgnoreCase ) )
			{
				if ( data.Value != null )
				{
					// The nested object is turned back into text and parsed a second time with
					// Json.NET. A null value leaves captured_immortal null, which ToString prints
					// as NULL.
					resupplyData.captured_immortal = Newtonsoft.Json.JsonConvert.DeserializeObject<ArmyData.CapturedImmortal>( data.Value.ToString() );
				}
			}
			else if ( data.Key.Equals( "army_creatures", StringComparison.OrdinalIgnoreCase ) )
			{
				// The creature map is re-parsed from its string form, and each name is added with
				// its count, e.g. an entry with count 3 adds that name -> 3.
				SimpleJson.JsonObject armyData = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>( data.Value.ToString() );
				foreach( KeyValuePair<string, object> armyCreature in armyData )
				{
					resupplyData.army_creatures.Add( armyCreature.Key, Convert.ToUInt32(armyCreature.Value) );
				}
			}
			else if ( data.Key.Equals( "guild_creatures", StringComparison.OrdinalIgnoreCase ) )
			{
				SimpleJson.JsonObject guildData = SimpleJson.SimpleJson.DeserializeObject<SimpleJson.JsonObject>( data.Value.ToString() );
				foreach( KeyValuePair<string, object> guildCreature in guildData )
				{
					resupplyData.guild_creatures.Add( guildCreature.Key, Convert.ToUInt32(guildCreature.Value) );
				}
			}
		}
		
		return resupplyData;
	}
}
