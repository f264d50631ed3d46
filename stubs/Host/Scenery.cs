// Stand-in for the game's scene and BepInEx's chainloader: builds one small scene of Graveyard Keeper 2's
// objects and adds Plugin to a manager object kept across scenes, as BepInEx does.
using Alranix.FirstPerson;
using LazyBearTechnology;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Scenery
    {
        public static void Build()
        {
            // This stub destroys the old scene's root objects and makes the new scene active
            // before the call returns, so the objects built below belong to the new scene; Unity's
            // LoadScene instead completes on the next frame.
            SceneManager.LoadScene("Graveyard");
            new GameObject("Main Game").AddComponent<MainGame>().gameState = MainGame.GameState.GAME;
            MainGame.IsGamePaused = false;

            PlayerController player = Place("Player", null, new Vector3(2f, 0f, 3f)).AddComponent<PlayerController>();
            player.PhysicalBody = player.transform;
            player.IsControlsEnabled = true;
            player.Ssm = new SimpleStateMachine { CurState = new FreePlayerState(player) };
            player.View = Place("Player View", player.transform, new Vector3(2f, 0f, 3f)).AddComponent<PlayerView>();
            player.View.Facing = new Vector2(1f, 0f);
            MainGame.PlayerController = player;

            CameraSystem cameras = Place("Camera System", null, new Vector3(2f, 0f, 3f)).AddComponent<CameraSystem>();
            cameras.MainCamera = Place("Main Camera", cameras.transform, new Vector3(2f, 0f, 3f)).AddComponent<Camera>();
            cameras.WorldCamera = Place("World Camera", cameras.transform, new Vector3(2f, 12f, -9f)).AddComponent<Camera>();
            cameras.WorldCamera.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
            cameras.WorldCamera.orthographic = true;
            cameras.WorldCamera.farClipPlane = 200f;
            cameras.WorldCamera.clearFlags = CameraClearFlags.Depth;
            cameras.WorldCamera.backgroundColor = new Color(0.1f, 0.2f, 0.3f, 0f);

            ChunkManager chunks = Place("Chunk Manager", null, Vector3.zero).AddComponent<ChunkManager>();
            chunks.IsActive = true;
            chunks.Chunks.Add(Place("Near Chunk", null, new Vector3(0f, 0f, 12f)));
            chunks.Chunks.Add(Place("Far Chunk", null, new Vector3(0f, 0f, 110f)));

            // Unity gives Shader and Sprite no public constructors and provides them through
            // Shader.Find and Sprite.Create, so shaders and sprites made this way exist only in
            // this stub.
            Material upright = new Material(new Shader { name = "Custom/3D Sprite" });
            upright.SetFloat("_ForceVertical", 0f);
            Material other = new Material(new Shader { name = "Sprites/Default" });
            other.SetFloat("_ForceVertical", 0f);
            AddSprite("Player Body", player.View.transform, new Vector3(2f, 0.5f, 3f), upright);
            AddSprite("Player Head", player.View.transform, new Vector3(2f, 1.2f, 3f), upright);
            AddSprite("Gravestone", null, new Vector3(4f, 0f, 8f), upright);
            AddSprite("Tree", null, new Vector3(-3f, 0f, 10f), upright);
            AddSprite("Grass", null, new Vector3(1f, 0f, 5f), upright).sprite.name = "ground_grass";
            AddSprite("Rug", null, new Vector3(0f, 0f, 6f), upright).transform.rotation = Quaternion.Euler(90f, 0f, 0f);
            AddSprite("Icon", null, new Vector3(2f, 0f, 6f), upright).gameObject.layer = 5;
            AddSprite("Sign", Place("Canvas", null, Vector3.zero).AddComponent<Canvas>().transform, new Vector3(0f, 0f, 7f), upright);
            AddSprite("Lamp", null, new Vector3(3f, 0f, 4f), other);
            AddSprite("Tower", null, new Vector3(0f, 0f, 200f), upright);
        }

        public static GameObject LoadPlugin()
        {
            GameObject manager = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(manager);
            manager.AddComponent<Plugin>();
            return manager;
        }

        private static GameObject Place(string name, Transform parent, Vector3 position)
        {
            GameObject item = new GameObject(name);
            item.transform.parent = parent;
            item.transform.position = position;
            return item;
        }

        private static SpriteRenderer AddSprite(string name, Transform parent, Vector3 position, Material material)
        {
            SpriteRenderer renderer = Place(name, parent, position).AddComponent<SpriteRenderer>();
            renderer.sprite = new Sprite { name = name };
            renderer.sharedMaterial = material;
            return renderer;
        }
    }
}
