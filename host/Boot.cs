using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// What the engine does before the first scene: the Input Manager's buttons and axes (project
    /// settings), the data assets, the build's scene list, then the first scene, the menu.
    /// </summary>
    public static class Boot
    {
        /// <summary>The named buttons and their keys, as defined in the Input Manager (the commands resolve names with it).</summary>
        public static readonly Dictionary<string, KeyCode[]> Buttons = new Dictionary<string, KeyCode[]>();
        /// <summary>The key axes: negative and positive key.</summary>
        public static readonly Dictionary<string, (KeyCode negative, KeyCode positive)> Axes = new Dictionary<string, (KeyCode, KeyCode)>();

        public static void Start()
        {
            DefineInput();
            DefineLayerCollisions();
            GameData.Build();
            SceneManager.Register("Menu", MenuScene.Build);
            SceneManager.Register("Game", GameScene.Build);
            WorldPrefabs.RegisterLocationScenes();
            SceneManager.LoadScene("Menu");
        }

        /// <summary>
        /// The physics settings' layer collision matrix: the layers whose colliders never meet. The
        /// large trigger spheres on Ignore Raycast (the harvestables' activators, the locations'
        /// entry triggers) are for players on foot; the airship, which stops on any trigger it
        /// touches, passes them by, and so do the rolling tumbleweeds, on that layer too. The spawn
        /// blocker volumes are only for the Terraformer's check: they meet nothing.
        /// </summary>
        static void DefineLayerCollisions()
        {
            int ignoreRaycast = LayerMask.NameToLayer("Ignore Raycast");
            Physics.IgnoreLayerCollision(ignoreRaycast, LayerMask.NameToLayer("Airship"));
            Physics.IgnoreLayerCollision(ignoreRaycast, ignoreRaycast);
            for (int layer = 0; layer < 32; layer++)
                Physics.IgnoreLayerCollision(LayerMask.NameToLayer("Spawn Blocker"), layer);
        }

        static void DefineInput()
        {
            Axis("Horizontal", KeyCode.A, KeyCode.D);
            Axis("Vertical", KeyCode.S, KeyCode.W);
            Input.DefineMouseAxis("Mouse X", 0);
            Input.DefineMouseAxis("Mouse Y", 1);
            Input.DefineMouseAxis("Change Action Bar", 2);

            Button("Jump", KeyCode.Space);
            Button("Sprint", KeyCode.LeftShift);
            Button("Toggle Sprint", KeyCode.RightShift);
            Button("Crouch", KeyCode.C, KeyCode.LeftControl);
            Button("Toggle Crouch", KeyCode.RightControl);
            // The prompts: "E to ...", "F to ...", "G to ...".
            Button("Use", KeyCode.E);
            Button("Alt Use", KeyCode.F);
            Button("Alt2 Use", KeyCode.G);
            Button("Use Tool", KeyCode.Mouse0);
            Button("Reload", KeyCode.R);
            Button("Change Ammo Type", KeyCode.T);
            // "Left click to deconstruct", "Right click to exit build mode".
            Button("Build Mode", KeyCode.B);
            Button("Build", KeyCode.Mouse0);
            Button("Exit Build Mode", KeyCode.Mouse1);
            Button("Rotate Blueprint", KeyCode.Q);
            Button("Rotate Blueprint Anticlockwise", KeyCode.Z);
            // "Space to take all items".
            Button("Loot All", KeyCode.Space, KeyCode.L);
            for (int i = 1; i <= 10; i++)
                Button("Action Bar " + i, i == 10 ? KeyCode.Alpha0 : KeyCode.Alpha0 + i);
        }

        static void Button(string name, params KeyCode[] keys)
        {
            Buttons[name] = keys;
            Input.DefineButton(name, keys);
        }

        static void Axis(string name, KeyCode negative, KeyCode positive)
        {
            Axes[name] = (negative, positive);
            Input.DefineAxis(name, negative, positive);
        }
    }
}
