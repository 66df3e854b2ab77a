// A plain stand-in for Unity's assets, audio, camera and Resources folder, made so that the game's
// scripts build and run here. It holds only what the scripts and the start call; it is not Unity.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        public string text;
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool isPlaying;

        public void Play()
        {
            isPlaying = clip != null;
        }
    }

    public class Camera : Behaviour
    {
        // Each scene here has one camera, so the last one made is the one tagged MainCamera.
        public static Camera main;

        public Camera()
        {
            main = this;
        }
    }

    public static class Resources
    {
        /// <summary>
        /// Loads the file of that path, with any extension, from the Resources folder beside the
        /// program; null when there is none, as in Unity.
        /// </summary>
        public static T Load<T>(string path) where T : Object, new()
        {
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path));
            var file = Directory.Exists(folder) ? Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault() : null;
            if (file == null)
            {
                return null;
            }
            var asset = new T { name = Path.GetFileName(path) };
            if (asset is TextAsset textAsset)
            {
                textAsset.text = File.ReadAllText(file);
            }
            return asset;
        }
    }
}
