// Stand-in for Plugin.SimpleAudioPlayer: a player with no speaker. Load keeps the sound's bytes, Play
// records them in Tocados (the playback ends at once), so a host can tell which sound played.
using System.Collections.Generic;
using System.IO;

namespace Plugin.SimpleAudioPlayer
{
    public interface ISimpleAudioPlayer
    {
        bool IsPlaying { get; }
        bool Load(Stream audioStream);
        void Play();
    }

    public static class CrossSimpleAudioPlayer
    {
        /// <summary>
        /// Os bytes de cada som tocado, na ordem.
        /// </summary>
        public static List<byte[]> Tocados { get; } = new List<byte[]>();

        public static ISimpleAudioPlayer Current { get; } = new Player();

        public static ISimpleAudioPlayer CreateSimpleAudioPlayer() => new Player();

        private class Player : ISimpleAudioPlayer
        {
            private byte[] som;

            public bool IsPlaying => false;

            public bool Load(Stream audioStream)
            {
                if (audioStream == null) return false;
                var memoria = new MemoryStream();
                audioStream.CopyTo(memoria);
                som = memoria.ToArray();
                return true;
            }

            public void Play()
            {
                if (som != null)
                    lock (Tocados) Tocados.Add(som);
            }
        }
    }
}
