// Stand-in for Mythic's logging helper (Mythic.Debug), for the console port: release logs go to the Unity log (standard error).
namespace Mythic
{
    public static class Debug
    {
        public static void LogRelease(string format, params object[] args)
        {
            UnityEngine.Debug.Log(string.Format(format, args));
        }
    }
}
