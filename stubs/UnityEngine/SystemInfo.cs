// Stand-in for Unity's SystemInfo (facts about the device), for the console port.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel = "Linux console";
    }
}
