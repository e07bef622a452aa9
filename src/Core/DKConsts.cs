using System.Text.RegularExpressions;

public enum PlatformType
{
    ALL,
    IOS,
    ANDROID,
    AMAZON,
}

public static class DKConsts
{
    public static readonly Regex c_EMAIL_REGEX = new Regex(@"^[A-Za-z0-9._%+\-]+@[A-Za-z0-9.\-]+\.[A-Za-z]{2,}$");

    // The console port plays the part of the Android build.
    public static PlatformType Platform
    {
        get { return SocialController.isDeviceAmazon() ? PlatformType.AMAZON : PlatformType.ANDROID; }
    }
}
