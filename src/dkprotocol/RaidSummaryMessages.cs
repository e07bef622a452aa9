// Server summaries of the PvE raids of the campaign (optional fields carry *Specified flags).
using Newtonsoft.Json;

namespace dkprotocol
{
    /// <summary>
    /// Each optional field keeps a nullable backing value: the getter reads an unset one as 0 or
    /// empty, and its Specified flag tells whether it was set.
    /// </summary>
    public class PVEAttackRaidSummary
    {
        private uint? m_gold;
        private uint? m_stone;
        private string m_immortalType;

        public string dungeon_name = string.Empty;

        public uint gold { get { return m_gold ?? 0u; } set { m_gold = value; } }
        /// <summary>
        /// Setting the flag true keeps the current value, so on an unset field it stores 0; setting
        /// it false clears the field.
        /// </summary>
        [JsonIgnore]
        public bool goldSpecified { get { return m_gold != null; } set { m_gold = value ? gold : (uint?)null; } }

        public uint stone { get { return m_stone ?? 0u; } set { m_stone = value; } }
        [JsonIgnore]
        public bool stoneSpecified { get { return m_stone != null; } set { m_stone = value ? stone : (uint?)null; } }

        public string immortal_type { get { return m_immortalType ?? string.Empty; } set { m_immortalType = value; } }
        [JsonIgnore]
        public bool immortal_typeSpecified { get { return m_immortalType != null; } set { m_immortalType = value ? immortal_type : null; } }
    }

    /// <summary>
    /// No presence flags here: each amount is a plain field that defaults to 0.
    /// </summary>
    public class PVEDefenseRaidSummary
    {
        public string raid_name = string.Empty;
        public uint gold;
        public uint stone;
        public uint dreadstone;
        public uint gem;
    }
}
