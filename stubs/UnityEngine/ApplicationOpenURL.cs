// Stand-in for UnityEngine's Application.OpenURL: there is no browser, so the address is only logged.
namespace UnityEngine
{
    public static partial class Application
    {
        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }
}
