// Stand-in for the Unity engine's player loop: the driver that the host and the tests call to run frames.
namespace UnityEngine
{
    public static class EngineLoop
    {
        public static int frameCount;

        public static void Frame()
        {
            frameCount++;
        }

        public static void RunFrames(int count)
        {
            for (int i = 0; i < count; i++)
                Frame();
        }
    }
}
