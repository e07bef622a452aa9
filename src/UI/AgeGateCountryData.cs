using System.Globalization;

// The player's country for the age gate and country-limited events: the device region's two-letter code.
public class AgeGateCountryData : MonoSingleton<AgeGateCountryData>
{
    private string m_countryCode;

    public string CountryCode
    {
        get
        {
            if (m_countryCode == null)
            {
                m_countryCode = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            }
            return m_countryCode;
        }
    }
}
