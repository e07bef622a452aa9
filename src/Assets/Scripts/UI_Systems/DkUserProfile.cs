/*
 * Wraps another IUserProfile and forwards every interface property to it. It adds an ELO value and
 * a playsDK flag, both given to the constructor.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class DkUserProfile : IUserProfile
{
    public uint ELO;
    public bool playsDK;

    /// <summary>
    /// The wrapped profile is not null-checked, so each forwarded property needs it to be set.
    /// </summary>
    IUserProfile m_profile;

    public DkUserProfile(uint elo, IUserProfile profile, bool playsDK)
    {
        ELO = elo;
        m_profile = profile;
        this.playsDK = playsDK;
    }

    #region IUserProfile Members

    public string id
    {
        get { return m_profile.id; }
    }

    public Texture2D image
    {
        get { return m_profile.image; }
    }

    public bool isFriend
    {
        get { return m_profile.isFriend; }
    }

    public UserState state
    {
        get { return m_profile.state; }
    }

    public string userName
    {
        get { return m_profile.userName; }
    }

    #endregion
}
