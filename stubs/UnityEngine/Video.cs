// Stand-in for the Unity engine: a video player without a picture. Its time advances with Time.deltaTime while it plays.
namespace UnityEngine.Video
{
    public sealed class VideoPlayer : Behaviour
    {
        // 设置 time 即跳转
        public double time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        private void Update()
        {
            if (isPlaying) time += Time.deltaTime;
        }
    }
}
