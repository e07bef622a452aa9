// Stand-in for Wwise's AkCallbackManager (event callback delegate and callback infos), for the console port.
public static class AkCallbackManager {
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);

    public class AkMarkerCallbackInfo {
        public string strLabel;
    }

    public class AkMusicSyncCallbackInfo {
        public string pszUserCueName;
    }
}
