// Stand-in for the game engine's animation, rendering and sound (UnityEngine): clips that only keep
// time, renderers and materials that draw nothing, sound sources that log what they play, and
// textures that encode blank pixels as PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Loop = 2,
    }

    public class AnimationClip : Object
    {
        internal float mLength = 1f;
    }

    public class AnimationState
    {
        internal bool mPlaying;
        internal float mLength;

        public float time;
        public float speed = 1f;
        public WrapMode wrapMode;

        public float normalizedTime
        {
            get { return time / mLength; }
            set { time = value * mLength; }
        }
    }

    /// <summary>
    /// Any clip asked for exists, 1 s long unless the prefab gives it another length. A Loop clip
    /// plays on; any other stops at its end with its time back at 0.
    /// </summary>
    public class Animation : Component
    {
        private readonly Dictionary<string, AnimationState> mStates = new Dictionary<string, AnimationState>();
        internal readonly Dictionary<string, float> mLengths = new Dictionary<string, float>();

        public AnimationClip clip;

        public AnimationState this[string name]
        {
            get
            {
                if (!mStates.ContainsKey(name))
                {
                    mStates[name] = new AnimationState { mLength = mLengths.ContainsKey(name) ? mLengths[name] : 1f };
                }
                return mStates[name];
            }
        }

        public bool isPlaying { get { return mStates.Values.Any(s => s.mPlaying); } }

        /// <summary>
        /// Stops and rewinds the other clips; a clip already playing goes on.
        /// </summary>
        public bool Play(string animation)
        {
            AnimationState state = this[animation];
            foreach (AnimationState other in mStates.Values.Where(s => s != state && s.mPlaying))
            {
                other.mPlaying = false;
                other.time = 0f;
            }
            state.mPlaying = true;
            // Always returns true, even for a name with no clip, whereas Unity returns false when
            // the animation can't be played.
            return true;
        }

        public void Rewind()
        {
            foreach (AnimationState state in mStates.Values)
            {
                state.time = 0f;
            }
        }

        internal void Advance(float deltaTime)
        {
            foreach (AnimationState state in mStates.Values.Where(s => s.mPlaying))
            {
                state.time += deltaTime * state.speed;
                if (state.wrapMode != WrapMode.Loop && state.time >= state.mLength)
                {
                    state.mPlaying = false;
                    state.time = 0f;
                }
            }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material = new Material();
    }

    public class ParticleEmitter : Component
    {
        public bool emit = true;
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Writes a line for each sound it plays.
    /// </summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;
        public float minDistance;
        public float maxDistance;

        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (clip != null)
            {
                isPlaying = true;
                Console.WriteLine("Play " + clip.name);
            }
        }

        public void Pause()
        {
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("PlayOneShot " + clip.name);
        }
    }

    public enum TextureFormat
    {
        RGB24,
    }

    public class RenderTexture : Object
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Width, height and depth are ignored and nothing is allocated, unlike Unity.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
        }
    }

    public class Texture2D : Object
    {
        private readonly int mWidth;
        private readonly int mHeight;

        /// <summary>
        /// The format and mipmap flag are ignored.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            mWidth = width;
            mHeight = height;
        }

        /// <summary>
        /// Nothing is rendered here, so the pixels stay blank.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        /// <summary>
        /// An 8-bit RGB PNG of the texture's size.
        /// </summary>
        public byte[] EncodeToPNG()
        {
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Optimal))
            {
                // Each row is a zero filter byte followed by zero samples, so the PNG is always
                // black, whereas Unity encodes the texture's real pixels.
                byte[] row = new byte[1 + mWidth * 3];
                for (int y = 0; y < mHeight; y++)
                {
                    zlib.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            BigEndian(header, 0, mWidth);
            BigEndian(header, 4, mHeight);
            header[8] = 8;
            header[9] = 2;
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void BigEndian(byte[] buffer, int offset, int value)
        {
            for (int i = 0; i < 4; i++)
            {
                buffer[offset + i] = (byte)(value >> (24 - 8 * i));
            }
        }

        private static void WriteChunk(Stream png, string type, byte[] data)
        {
            byte[] chunk = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            byte[] number = new byte[4];
            BigEndian(number, 0, data.Length);
            png.Write(number, 0, 4);
            png.Write(chunk, 0, chunk.Length);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in chunk)
            {
                crc ^= b;
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            BigEndian(number, 0, (int)~crc);
            png.Write(number, 0, 4);
        }
    }
}
