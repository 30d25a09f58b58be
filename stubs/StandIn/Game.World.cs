// Stand-in for the game's world types (SandSailorStudio.WorldGen, SandSailorStudio.Attributes, SSSGame,
// SSSGame.Weather) and Photon Fusion's network runner: world settings with levels, children and
// defaults, their row controls, characters with data sheets and attributes, the weather, the cost
// manager and the input actions. Not the game: see README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using SandSailorStudio.Attributes;
using SandSailorStudio.Localization;
using SandSailorStudio.UI;
using SandSailorStudio.WorldGen;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Fusion
{
    public class NetworkRunner : MonoBehaviour
    {
        /// <summary>
        /// Here both flags are plain values set directly and start false; in Photon Fusion's
        /// NetworkRunner they are read-only and follow the mode the runner was started in and, in
        /// shared mode, which peer is master client.
        /// </summary>
        public bool IsServer { get; internal set; }
        public bool IsSharedModeMasterClient { get; internal set; }
    }
}

namespace SandSailorStudio.WorldGen
{
    public interface IWorldCustomizationPanel
    {
        GameObject gameObject { get; }
        void SetPanel(WorldCustomizationData data);
    }

    public class WorldCustomizationData : ScriptableObject
    {
        public int id;
        public string nameKey;
        public string descriptionKey;
        public bool isHidden;
        public WorldCustomizationData parent;
    }

    // A setting: one value per level, a default level and the selected one. Moving it sends its dependent
    // children back to their defaults.
    public class WorldCustomizationSelector : WorldCustomizationData
    {
        public float[] values = Array.Empty<float>();
        public int defaultLevel;
        public GameObject uiPanelPrefab;
        internal readonly List<WorldCustomizationData> Children = new();
        private int _level;

        public int GetSelectedLevel() => _level;

        public void SelectLevel(int level)
        {
            level = Math.Clamp(level, 0, values.Length - 1);
            if (level == _level) return;
            _level = level;
            foreach (var child in Children.OfType<WorldCustomizationSelector>()) child.SetDefault();
        }

        public void SetDefault() => SelectLevel(defaultLevel);

        public float GetValue() => values[_level];

        public bool GetChildren(Il2CppSystem.Collections.Generic.List<WorldCustomizationData> children)
        {
            foreach (var child in Children) children.Add(child);
            return Children.Count > 0;
        }

        public IWorldCustomizationPanel CreateUIPanel(Transform parent)
        {
            if (uiPanelPrefab == null) return null;
            return UnityEngine.Object.Instantiate(uiPanelPrefab, parent, false).GetComponent<WorldCustomizationSelectorPanel>();
        }
    }

    public class WorldCustomizationCategory : Il2CppSystem.Object
    {
        public string titleKey;
        public bool isHidden;
        public Il2CppSystem.Collections.Generic.List<int> items = new();
    }

    public class WorldCustomizationSection : Il2CppSystem.Object
    {
        public string titleKey;
        public bool isHidden;
        public GameObject customLayout;
        public Il2CppSystem.Collections.Generic.List<WorldCustomizationCategory> categories = new();
    }

    public class WorldCustomizationConfig : Il2CppSystem.Object
    {
        internal static WorldCustomizationConfig Active;
        public Il2CppSystem.Collections.Generic.List<WorldCustomizationSection> sections = new();
        internal readonly Dictionary<int, WorldCustomizationData> Data = new();

        public static WorldCustomizationConfig GetActive() => Active;

        public WorldCustomizationData GetData(int id) => Data.TryGetValue(id, out var data) ? data : null;
    }

    // A layout with named places: a key's place, or the layout itself when it has none for the key.
    public class WorldCustomizationLayout : MonoBehaviour
    {
        public TMP_Text sectionName;
        public List<string> keys = new();
        public List<GameObject> places = new();

        public GameObject GetContentParent(string key)
        {
            int index = keys.IndexOf(key);
            return index >= 0 ? places[index] : gameObject;
        }

        public void SetSectionName(string title)
        {
            if (sectionName != null) sectionName.text = title;
        }
    }

    // A setting's row control: its name and its value stepper.
    public class WorldCustomizationSelectorPanel : MonoBehaviour, IWorldCustomizationPanel
    {
        public TMP_Text nameLabel;
        public IncreaseDecreasePanel stepper;

        public void SetPanel(WorldCustomizationData data)
        {
            var localized = nameLabel.GetComponent<SSSGame.Localization.LocalizedText>();
            if (localized != null) localized.key = data.nameKey;
            nameLabel.text = LocalizationManager.Text(data.nameKey);
            if (stepper == null) return;
            stepper.Setting = data as WorldCustomizationSelector;
            stepper.Show();
        }
    }
}

namespace SandSailorStudio.Attributes
{
    public class Attribute : Il2CppSystem.Object
    {
        public int id;
        public float baseValue;

        public float GetValue() => baseValue;
        public void SetValue(float value) => baseValue = value;
    }

    public class AttributeManager : MonoBehaviour
    {
        public List<Attribute> attributes = new();

        public Attribute GetAttribute(int id) => attributes.FirstOrDefault(a => a.id == id);
    }
}

namespace SSSGame
{
    public class BaseStat : Il2CppSystem.Object
    {
        public int attributeId;
    }

    // A data-sheet row: the value its setting presents at the setting's selected level.
    public class BaseStats : Il2CppSystem.Object
    {
        public BaseStat baseStat;
        public WorldCustomizationSelector customizationSelector;

        public float Value => customizationSelector != null ? customizationSelector.GetValue() : 0f;
    }

    public class CharacterDataSheet : ScriptableObject
    {
        public Il2CppInterop.Runtime.InteropTypes.Arrays.Il2CppReferenceArray<BaseStats> baseStats;
    }

    public class Character : MonoBehaviour
    {
        public CharacterDataSheet dataSheet;
        public bool isPlayer;
        public int localAuthorityMask;

        public AttributeManager GetAttributeManager() => GetComponent<AttributeManager>();
        public string GetName() => name;
        public bool IsPlayer() => isPlayer;
        public int GetLocalAuthorityMask() => localAuthorityMask;
    }

    public class Villager : Character
    {
        public SandSailorStudio.Attributes.Attribute HighestProficiency { get; internal set; }

        // A proficiency that rose above the stored highest becomes the stored highest.
        public void _OnProficiencyLevelChanged(int attributeId, float value)
        {
            if (HighestProficiency == null || value > HighestProficiency.GetValue())
                HighestProficiency = GetAttributeManager().GetAttribute(attributeId);
        }
    }

    public class Player : MonoBehaviour
    {
        public Character playerCharacter;
    }

    public class PlayerManager : MonoBehaviour
    {
        public Player LocalPlayer { get; internal set; }
    }

    public class PopulationManager : MonoBehaviour
    {
        internal readonly Il2CppSystem.Collections.Generic.List<Villager> Villagers = new();

        public Il2CppSystem.Collections.Generic.List<Villager> GetAllVillagers() => Villagers;
    }

    // A buildable item whose cost follows the cost setting.
    public class CustomizableItem : Il2CppSystem.Object
    {
        public string name;
        public float baseCost;
        public float cost;
    }

    public class GameCustomizationManager : MonoBehaviour
    {
        public Il2CppSystem.Collections.Generic.List<WorldCustomizationSelector> requiredPreparationData = new();
        public List<CustomizableItem> items = new();

        public void PrepareItemsForCustomization()
        {
            float factor = requiredPreparationData.Aggregate(1f, (f, s) => f * s.GetValue());
            foreach (var item in items) item.cost = item.baseCost * factor;
        }

        public void ResetItemsCustomization()
        {
            foreach (var item in items) item.cost = item.baseCost;
        }
    }

    public class GameInputControls : Il2CppSystem.Object
    {
        public struct MenuControlsActions
        {
            public InputAction PageNavigation { get; internal set; }
            public InputAction PanelAction1 { get; internal set; }
            public InputAction PanelAction2 { get; internal set; }
        }

        public MenuControlsActions MenuControls { get; } = new()
        {
            PageNavigation = new InputAction("PageNavigation"),
            PanelAction1 = new InputAction("PanelAction1"),
            PanelAction2 = new InputAction("PanelAction2"),
        };
    }

    public class InputManager : MonoBehaviour
    {
        public static GameInputControls controls { get; internal set; } = new();
    }
}

namespace SSSGame.Weather
{
    // The running weather: winter length and storm level, read from their settings on LoadCustomization.
    public class WeatherSystem : MonoBehaviour
    {
        public static WeatherSystem Instance { get; internal set; }

        public WorldCustomizationSelector winterSetting;
        public WorldCustomizationSelector stormSetting;
        public float winterDays;
        public float stormLevel;

        public void LoadCustomization(ref bool newGame)
        {
            winterDays = winterSetting.GetValue();
            stormLevel = stormSetting.GetValue();
        }
    }
}
