// What the login left behind: the server's manifest and whether the audio banks are loaded.
public static class LoginController
{
    public static ManifestData CompletedManifest;
    public static bool s_loadedAudioBanks;
}
