// Stand-in for Unity's Input System: PlayerInput, an InputActionAsset read from an .inputactions
// file (the Input System's own JSON: maps, their actions and bindings) and InputAction.performed.
// No devices: StandIn.Player.Key presses a key through the bindings of every enabled asset.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace UnityEngine.InputSystem
{
    public enum PlayerNotifications { InvokeCSharpEvents }

    /// <summary>
    /// Unlike Unity's PlayerInput, nothing here enables the actions when the component is enabled,
    /// so the asset stays off until Enable is called on it.
    /// </summary>
    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions { get; set; }
        public PlayerNotifications notificationBehavior { get; set; }
        public Camera camera { get; set; }

        // As in Unity, a disabled or destroyed PlayerInput switches its actions off.
        void OnDisable() { if (actions != null) actions.Disable(); }
    }

    public class InputActionAsset : ScriptableObject
    {
        internal static readonly List<InputActionAsset> enabledAssets = new List<InputActionAsset>();
        internal readonly List<InputAction> actions = new List<InputAction>();

        public static InputActionAsset FromJson(string json)
        {
            InputActionAsset asset = CreateInstance<InputActionAsset>();
            foreach (JsonElement map in JsonDocument.Parse(json).RootElement.GetProperty("maps").EnumerateArray())
            {
                List<(InputAction action, string id)> actions = map.GetProperty("actions").EnumerateArray()
                    .Select(a => (new InputAction(a.GetProperty("name").GetString()), a.TryGetProperty("id", out JsonElement id) ? id.GetString() : null)).ToList();
                foreach (JsonElement binding in map.GetProperty("bindings").EnumerateArray())
                {
                    string target = binding.GetProperty("action").GetString();
                    actions.Find(a => a.action.name == target || a.id == target).action?.bindings.Add(binding.GetProperty("path").GetString());
                }
                asset.actions.AddRange(actions.Select(a => a.action));
            }
            return asset;
        }

        /// <summary>
        /// Only an exact name matches here; Unity's FindAction also accepts an action's id or a
        /// "map/action" path, and ignores case.
        /// </summary>
        public InputAction FindAction(string actionNameOrId) { return actions.Find(a => a.name == actionNameOrId); }

        public void Enable() { if (!enabledAssets.Contains(this)) enabledAssets.Add(this); }

        public void Disable() { enabledAssets.Remove(this); }
    }

    public class InputAction
    {
        internal readonly List<string> bindings = new List<string>();

        public InputAction(string name) { this.name = name; }

        public string name { get; }

        public event Action<CallbackContext> performed;

        internal void Perform() { performed?.Invoke(new CallbackContext(this)); }

        public struct CallbackContext
        {
            internal CallbackContext(InputAction action) { this.action = action; }

            public InputAction action { get; }
        }
    }
}
