// Stand-in for Thread Ninja (CielaSpike): everything runs on the game thread, so the jump markers are plain
// objects that an engine coroutine treats as a one-frame wait.
namespace CielaSpike
{
    public static class Ninja
    {
        public static readonly object JumpBack = new object();
        public static readonly object JumpToUnity = new object();
    }
}
