// Stand-in for Unity's social platform types (UnityEngine.SocialPlatforms: IUserProfile, UserState), for the console port.
namespace UnityEngine.SocialPlatforms
{
  public enum UserState { Online, OnlineAndAway, OnlineAndBusy, Offline, Playing }

  public interface IUserProfile
  {
    string userName { get; }
    string id { get; }
    bool isFriend { get; }
    UserState state { get; }
    Texture2D image { get; }
  }
}
