// Stand-in for Unity's rendering, camera, screen and audio (the engine is not available here): no
// pixel is drawn and no sound is played; the scripts' settings are kept and a screenshot is blank.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine {

    public class Shader : Object {
        /// <summary>
        /// Any name gives a new shader in this stub, while Unity's Shader.Find gives null for a
        /// shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object {
        public Color color { get; set; } = new Color(1, 1, 1);

        public Material(Shader shader) {
            name = shader.name;
        }

        public Material(Material source) {
            name = source.name + " (Instance)";
            color = source.color;
        }
    }

    public class Renderer : Component {
        Material assigned;
        bool ownCopy;

        public bool enabled { get; set; } = true;

        /// <summary>
        /// Reading it makes this renderer's own copy of the assigned material, once.
        /// </summary>
        public Material material {
            get {
                if (!ownCopy && assigned != null) {
                    assigned = new Material(assigned);
                    ownCopy = true;
                }
                return assigned;
            }
            set {
                assigned = value;
                ownCopy = false;
            }
        }
    }

    public class MeshRenderer : Renderer {
    }

    public class SkinnedMeshRenderer : Renderer {
    }

    public class Camera : Behaviour {
        public float fieldOfView { get; set; } = 60;
    }

    public class AudioSource : Behaviour {
        public bool isPlaying { get; private set; }

        public void Play() {
            // In this stub isPlaying stays true from here on, while in Unity it turns false once
            // the clip ends or when no clip is set.
            isPlaying = true;
        }
    }

    public static class Screen {
        /// <summary>
        /// Fixed at 1280 by 720 in this stub, while Unity reports the size of the actual game
        /// window.
        /// </summary>
        public static int width => 1280;
        public static int height => 720;
    }

    public static class ScreenCapture {
        /// <summary>
        /// Writes a blank (black) PNG of the screen's size times superSize.
        /// </summary>
        public static void CaptureScreenshot(string filename, int superSize) {
            int width = Screen.width * superSize, height = Screen.height * superSize;
            using FileStream file = File.Create(filename);
            file.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = 2;
            WriteChunk(file, "IHDR", header);
            using MemoryStream pixels = new MemoryStream();
            using (ZLibStream zlib = new ZLibStream(pixels, CompressionLevel.Fastest)) {
                byte[] row = new byte[1 + width * 3];
                for (int y = 0; y < height; y++) {
                    zlib.Write(row);
                }
            }
            WriteChunk(file, "IDAT", pixels.ToArray());
            WriteChunk(file, "IEND", new byte[0]);
        }

        static void WriteBigEndian(byte[] buffer, int offset, uint value) {
            for (int i = 0; i < 4; i++) {
                buffer[offset + i] = (byte)(value >> (24 - 8 * i));
            }
        }

        static void WriteBigEndian(byte[] buffer, int offset, int value) => WriteBigEndian(buffer, offset, (uint)value);

        static void WriteChunk(Stream stream, string type, byte[] data) {
            byte[] chunk = new byte[12 + data.Length];
            WriteBigEndian(chunk, 0, data.Length);
            Encoding.ASCII.GetBytes(type).CopyTo(chunk, 4);
            data.CopyTo(chunk, 8);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + data.Length; i++) {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) {
                    crc = (crc >> 1) ^ (0xEDB88320 & (0 - (crc & 1)));
                }
            }
            WriteBigEndian(chunk, 8 + data.Length, ~crc);
            stream.Write(chunk);
        }
    }
}
