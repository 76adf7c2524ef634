/*
 * Uses reflection to gather every field marked with VideoConfigAttribute on active scene
 * MonoBehaviours into named groups. Each entry keeps its component, FieldInfo, current value and a
 * global flag. Start calls RegisterAllVideoConfigs, which clears the groups, walks each
 * component's type chain and passes each marked field to RegisterConfig. In one group, a later
 * global field is set to the first global field's value. UpdateValue writes a new value into the
 * live component and keeps the stored copy in step.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;

namespace GALVOTIA.Scene
{
    [System.Serializable]
    public class VideoConfigData
    {
        public string FieldName { get; set; }
        /// <summary>
        /// A snapshot taken at registration; it changes through UpdateValue but not when the field
        /// is changed elsewhere.
        /// </summary>
        public object Value { get; set; }
        public MonoBehaviour Component { get; set; }
        public FieldInfo FieldInfo { get; set; }
        public bool GlobalConfig { get; set; }
        /// <summary>
        /// Does nothing unless both the field and the component are set; FieldInfo.SetValue throws
        /// if the value does not fit the field's type.
        /// </summary>
        public void UpdateValue(object newValue)
        {
            if (FieldInfo != null && Component != null)
            {
                FieldInfo.SetValue(Component, newValue);
                Value = newValue; // Update stored value
            }
        }
    }

    public class VideoConfigManager : MonoBehaviour
    {
        private static VideoConfigManager _instance;

        public static VideoConfigManager Instance
        {
            get
            {
                // Unity's overloaded null check also treats a destroyed manager as missing. A new
                // one is searched for, and if none exists a GameObject is made with the component.
                if (_instance == null)
                {
                    _instance = FindFirstObjectByType<VideoConfigManager>();
                    if (_instance == null)
                    {
                        GameObject obj = new GameObject("VideoConfigManager");
                        _instance = obj.AddComponent<VideoConfigManager>();
                    }
                }
                return _instance;
            }
            private set { _instance = value; }
        }

        [SerializeField]
        private Dictionary<string, List<VideoConfigData>> _configs = new Dictionary<string, List<VideoConfigData>>();

        public Dictionary<string, List<VideoConfigData>> Configs => _configs;

        /// <summary>
        /// A later global entry of a group takes the first global entry's value and is tracked
        /// beside it.
        /// </summary>
        public void RegisterConfig(string groupName, VideoConfigData configData, bool globalConfig)
        {
            if (!_configs.ContainsKey(groupName))
            {
                _configs[groupName] = new List<VideoConfigData>();
            }

            if (globalConfig)
            {
                // Looks for the group's first global entry before the new one is added. If "Cam"
                // already has global field A = 3 and B = 7 arrives as global, B's field is set to
                // 3 and both are listed.
                VideoConfigData globalData = _configs[groupName].FirstOrDefault(c => c.GlobalConfig);
                if (globalData != null)
                {
                    // The later component's field takes the first one's value.
                    configData.UpdateValue(globalData.Value);
                }
            }

            // The caller's flag overrides whatever the entry held.
            configData.GlobalConfig = globalConfig;
            _configs[groupName].Add(configData);
        }

        /// <summary>
        /// Collects the [VideoConfig] fields once every object of the scene has woken.
        /// </summary>
        private void Start()
        {
            RegisterAllVideoConfigs();
        }

        public void RegisterAllVideoConfigs()
        {
            // Clearing means each call rebuilds every group from scratch.
            _configs.Clear();

            // FindObjectsOfType skips inactive objects, so their fields are not collected.
            foreach (MonoBehaviour component in FindObjectsOfType<MonoBehaviour>())
            {
                List<FieldInfo> fields = new List<FieldInfo>();
                // DeclaredOnly on each base type in turn is what picks up private fields of base
                // classes, which a single GetFields call on the concrete type leaves out.
                for (System.Type type = component.GetType(); type != null; type = type.BaseType)
                    fields.AddRange(type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));

                foreach (var field in fields)
                {
                    // The attribute allows one use per field, so at most one is found and the
                    // first is read.
                    VideoConfigAttribute[] attributes = field.GetCustomAttributes(typeof(VideoConfigAttribute), false) as VideoConfigAttribute[];
                    if (attributes != null && attributes.Length > 0)
                    {
                        string groupName = attributes[0].GroupName;
                        bool globalConfig = attributes[0].GlobalConfig;

                        VideoConfigData configData = new VideoConfigData
                        {
                            FieldName = field.Name,
                            Value = field.GetValue(component),
                            Component = component,
                            FieldInfo = field,
                            GlobalConfig = globalConfig
                        };

                        RegisterConfig(groupName, configData, globalConfig);
                    }
                }
            }
        }

        /// <summary>
        /// True when the group holds an entry for the same component and field name.
        /// </summary>
        private bool IsConfigAlreadyRegistered(MonoBehaviour component, string fieldName, string groupName)
        {
            if (_configs.ContainsKey(groupName))
            {
                foreach (var configData in _configs[groupName])
                {
                    if (configData.Component == component && configData.FieldName == fieldName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Logs each group's name, then one line per entry with its stored value and global flag.
        /// </summary>
        public void DisplayConfigs()
        {
            foreach (var group in _configs)
            {
                Debug.Log("Group: " + group.Key);
                foreach (var config in group.Value)
                {
                    Debug.Log($"- {config.FieldName}: {config.Value} (Global: {config.GlobalConfig})");
                }
            }
        }
    }

    /// <summary>
    /// Only for fields, one per field, and not inherited.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class VideoConfigAttribute : System.Attribute
    {
        public string GroupName { get; private set; }
        public bool GlobalConfig { get; private set; }

        public VideoConfigAttribute(string groupName = "", bool globalConfig = false)
        {
            this.GroupName = groupName;
            this.GlobalConfig = globalConfig;
        }
    }
}
