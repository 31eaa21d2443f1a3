// Stand-in for the recorder host's plug-in contracts: the types that the recorder plug-in derives
// from or receives. The recorder itself (a host program) is not here; examples and tests play it.
using System;
using System.Collections.Generic;
using System.Drawing;
using UiPath.Recorder.Contracts.Canonical;
using UiPath.Recorder.Contracts.LowLevel;

namespace UiPath.Recorder.Contracts
{
    /// <summary>
    /// Names the plug-ins that must be loaded before the marked one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DependsOnAttribute : Attribute
    {
        public DependsOnAttribute(string pluginName, Type[] plugins)
        {
            PluginName = pluginName;
            Plugins = plugins;
        }

        public string PluginName { get; }
        public Type[] Plugins { get; }
    }

    /// <summary>
    /// What a plug-in tells the recorder after an event: pass it on to the next plug-in or stop.
    /// </summary>
    public enum PluginReply
    {
        Next = 0,
        Stop = 1
    }

    public class RecEventArgs : EventArgs
    {
        public RecEventArgs(object plugin)
        {
            Plugin = plugin;
        }

        public object Plugin { get; }
        public LowLevelRecData RecData { get; set; }
    }
}

namespace UiPath.Recorder.Contracts.Canonical
{
    /// <summary>
    /// Base of the data that a plug-in reports to the recorder.
    /// </summary>
    public abstract class LowLevelRecData
    {
        protected LowLevelRecData(int magic)
        {
        }

        public abstract string AsJson();
    }
}

namespace UiPath.Recorder.Contracts.LowLevel
{
    public abstract class LowLevelPluginImpl
    {
        public abstract event EventHandler<RecEventArgs> RecEvent;

        public virtual PluginReply OnKbEvent(KbEventArgs e) => PluginReply.Next;

        public virtual PluginReply OnMouseEvent(MouseEventArgs e) => PluginReply.Next;
    }

    /// <summary>
    /// Values that the plug-ins of one event share, by key.
    /// </summary>
    public class EventStore
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        /// <summary>
        /// False when the key is missing or holds a value of another type.
        /// </summary>
        public bool Get<T>(string key, out T value)
        {
            if (_values.TryGetValue(key, out object stored) && stored is T typed)
            {
                value = typed;
                return true;
            }
            value = default(T);
            return false;
        }

        public void Set(string key, object value)
        {
            _values[key] = value;
        }
    }

    public abstract class LowLevelEventArgs : EventArgs
    {
        public EventStore Store { get; } = new EventStore();
    }

    public enum KbType
    {
        Invalid = 0,
        KeyDown = 1,
        KeyUp = 2,
        SystemKeyDown = 3,
        SystemKeyUp = 4
    }

    public enum MouseType
    {
        Invalid = 0,
        MouseMove = 1,
        LeftClick = 2,
        RightClick = 3,
        MiddleClick = 4,
        MouseWheel = 5
    }

    public class KbEventArgs : LowLevelEventArgs
    {
        public KbEventArgs(KbType type, uint vkCode)
        {
            Type = type;
            VkCode = vkCode;
        }

        public KbType Type { get; }
        public uint VkCode { get; }
    }

    public class MouseEventArgs : LowLevelEventArgs
    {
        public MouseEventArgs(MouseType type, Point point)
        {
            Type = type;
            Point = point;
        }

        public MouseType Type { get; }
        public Point Point { get; }
    }
}
