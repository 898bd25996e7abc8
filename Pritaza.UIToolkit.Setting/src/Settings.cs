/*
 * Gives code one shared Settings asset, loaded from Resources on first access, to reach its
 * serialized PanelSettings.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Pritaza.UIToolkit.Setting
{
    public class Settings : ScriptableObject
    {
        private const string SettingPath = "UI-Toolkit-Settings";

        public PanelSettings PanelSettings => panelSettings;

        [SerializeField]
        private PanelSettings panelSettings;
        
        private static Settings instance;

        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    // If no asset exists at this Resources path, instance stays null and loading
                    // is retried on the next access.
                    instance = Resources.Load<Settings>(SettingPath);
                }

                return instance;
            }
        }

    }
}
