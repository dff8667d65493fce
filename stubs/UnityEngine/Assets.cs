// Stand-in for the game's engine content (UnityEngine): the prefabs that Resources.Load returns and
// the scenes that Application.LoadLevel builds, as blank placeholders that carry only what the
// scripts look up. Level layouts and tutorial settings are scene data: whoever drives a level scene
// fills them in.
using System;
using System.Linq;

namespace UnityEngine
{
    internal static class Assets
    {
        private static readonly string[] mObjectNames =
        {
            "Cactus", "Rock", "SinkHole", "PottedPlant", "ShoppingCart", "PlayTube", "PitBull", "TrashCan",
            "ArrowN", "ArrowE", "ArrowS", "ArrowW", "RichCat", "Statue", "ColorChangeB", "ColorChangeG",
            "ColorChangeR", "ColorChangeY", "Alien", "MoonRock", "Ant", "Teleporter1", "Teleporter2",
            "Teleporter3", "Teleporter4", "Lightning", "PlayTubeBroken",
        };

        private static readonly string[] mTriggerNames = { "PlayTube", "SinkHole", "Arrow", "ColorChange", "Teleporter" };

        public static Object Load(string path)
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            Func<GameObject> build = null;
            switch (path)
            {
            case "UI": build = BuildUI; break;
            case "Objects/SoundFX": build = BuildSoundFX; break;
            case "ScoringTile": build = BuildScoringTile; break;
            case "dillo": build = BuildDillo; break;
            case "RollingDillo": build = BuildRollingDillo; break;
            }
            if (path.StartsWith("Objects/") && mObjectNames.Contains(name))
            {
                build = () => BuildObject(name);
            }
            // Any name under Particles/ gives a prefab here, even one with no asset behind it,
            // where Resources.Load would return null.
            if (path.StartsWith("Particles/"))
            {
                build = () => BuildParticles(name);
            }
            return build == null ? null : new Prefab { name = name, mBuild = build };
        }

        /// <summary>
        /// 0: the launch scene; 1..5: the level scenes; 6: the main menu backdrop; 7..12: the movies.
        /// </summary>
        public static void BuildScene(int level)
        {
            if (level == 0)
            {
                BuildSoundFX();
                BuildUI();
            }
            else if (level >= 1 && level <= 5)
            {
                Camera("Intro", 2f).gameObject.AddComponent<ScreenShot>();
                GameObject controller = new GameObject("GameController");
                controller.tag = "GameController";
                controller.AddComponent<HandleTouchScript>();
                Transform arrows = new GameObject("Arrows").transform;
                for (int i = 0; i < 6; i++)
                {
                    Arrow(arrows, "arrow_right", new Vector3(4.5f, 0f, -3.5f + i));
                    Arrow(arrows, "arrow_left", new Vector3(3.5f - i, 0f, -4.5f));
                }
            }
            else if (level >= 7 && level <= 12)
            {
                Camera("Movie", 30f).gameObject.AddComponent<StoryScript>();
            }
        }

        private static Camera Camera(string clipName, float clipLength)
        {
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            Animation animation = camera.AddComponent<Animation>();
            animation.clip = new AnimationClip { name = clipName };
            // Clips carry no curves here, so each clip's length is a fixed number set by its name;
            // in Unity a clip's length comes from its keyframes.
            animation.mLengths[animation.clip.name] = clipLength;
            animation.Play(animation.clip.name);
            return camera.AddComponent<Camera>();
        }

        private static void Arrow(Transform arrows, string name, Vector3 position)
        {
            GameObject arrow = Child(arrows.gameObject, name);
            arrow.tag = "StartingTiles";
            Box(arrow, "StartingTiles", 1f, false);
            arrow.transform.position = position;
        }

        private static GameObject BuildUI()
        {
            GameObject ui = new GameObject("UI");
            UIManager manager = ui.AddComponent<UIManager>();
            manager.UIButtons = ui.AddComponent<UIToolkit>();
            manager.FrontEndButtons = ui.AddComponent<UIToolkit>();
            manager.bgs = Enumerable.Range(0, 10).Select(i => ui.AddComponent<UIToolkit>()).ToArray();
            return ui;
        }

        private static GameObject BuildSoundFX()
        {
            GameObject sound = new GameObject("SoundFX");
            SoundScript script = sound.AddComponent<SoundScript>();
            script.mAudioClips = Enum.GetNames(typeof(SoundFX)).Select(n => new AudioClip { name = n }).ToArray();
            script.mMusicClips = Enum.GetNames(typeof(Music)).Select(n => new AudioClip { name = n }).ToArray();
            return sound;
        }

        private static GameObject BuildScoringTile()
        {
            GameObject tile = new GameObject("ScoringTile");
            tile.AddComponent<ObjectScript>().mScoreTileMaterials = Materials(5);
            Child(tile, "Tile").AddComponent<Renderer>();
            Collider box = Box(tile, "ScoringTile", 1f, false);
            box.mCenter = new Vector3(0f, 0f, 0f);
            box.mSize = new Vector3(1f, 0.1f, 1f);
            return tile;
        }

        private static GameObject BuildDillo()
        {
            GameObject dillo = new GameObject("dillo");
            dillo.AddComponent<PieceScript>().materials = Materials(4);
            Child(dillo, "Body").AddComponent<Renderer>();
            Child(dillo, "TNT").AddComponent<Renderer>();
            Child(dillo, "D-Bowl").AddComponent<Renderer>();
            dillo.AddComponent<Animation>().mLengths["Digging"] = 2f;
            Box(dillo, "Dillo", 0.5f, false);
            return dillo;
        }

        private static GameObject BuildRollingDillo()
        {
            GameObject ball = new GameObject("RollingDillo");
            ball.AddComponent<RollingBall>().materials = Materials(4);
            Child(ball, "Ball").AddComponent<Renderer>();
            ball.AddComponent<Animation>();
            return ball;
        }

        private static GameObject BuildObject(string name)
        {
            GameObject o = new GameObject(name);
            o.AddComponent<ObjectScript>().mScoreTileMaterials = Materials(5);
            Child(o, "Model").AddComponent<Renderer>();
            o.AddComponent<Animation>();
            bool trigger = mTriggerNames.Any(t => name.StartsWith(t)) && name != "PlayTubeBroken";
            Box(o, trigger ? "Triggers" : "Objects", trigger ? 0.5f : 1f, trigger);
            if (name == "Ant")
            {
                Child(o, "A-Bowl").AddComponent<Renderer>();
            }
            return o;
        }

        private static Material[] Materials(int count)
        {
            return Enumerable.Range(0, count).Select(i => new Material { name = "Material " + i }).ToArray();
        }

        private static GameObject BuildParticles(string name)
        {
            GameObject effect = new GameObject(name);
            Child(effect, "Emitter").AddComponent<ParticleEmitter>();
            return effect;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        private static Collider Box(GameObject o, string layer, float width, bool trigger)
        {
            o.layer = LayerMask.NameToLayer(layer);
            Collider box = o.AddComponent<Collider>();
            box.isTrigger = trigger;
            box.mCenter = new Vector3(0f, 0.5f, 0f);
            box.mSize = new Vector3(width, 1f, width);
            return box;
        }
    }
}
