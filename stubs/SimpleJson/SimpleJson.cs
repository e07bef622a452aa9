// Stand-in for the SimpleJson library (SimpleJson.SimpleJson, JsonObject, JsonArray), over Newtonsoft.Json, for the console port.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimpleJson
{
	// A JSON object: its values are long, double, string, bool, null, JsonObject or JsonArray; ToString gives its JSON text.
	public class JsonObject : Dictionary<string, object>
	{
		public override string ToString()
		{
			return JsonConvert.SerializeObject( this );
		}
	}

	public class JsonArray : List<object>
	{
		public override string ToString()
		{
			return JsonConvert.SerializeObject( this );
		}
	}

	public static class SimpleJson
	{
		public static T DeserializeObject<T>( string json )
		{
			using ( var reader = new JsonTextReader( new StringReader( json ) ) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double } )
			{
				object value = ToObject( JToken.ReadFrom( reader ) );
				if ( value == null )
				{
					return default(T);
				}
				if ( value is T )
				{
					return (T)value;
				}
			}
			return JsonConvert.DeserializeObject<T>( json );
		}

		private static object ToObject( JToken token )
		{
			switch ( token.Type )
			{
			case JTokenType.Object:
				var jsonObject = new JsonObject();
				foreach ( JProperty property in ((JObject)token).Properties() )
				{
					jsonObject[property.Name] = ToObject( property.Value );
				}
				return jsonObject;
			case JTokenType.Array:
				var array = new JsonArray();
				foreach ( JToken item in (JArray)token )
				{
					array.Add( ToObject( item ) );
				}
				return array;
			default:
				return ((JValue)token).Value;
			}
		}
	}
}
