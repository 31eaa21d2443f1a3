using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using UiPath.Recorder.Contracts.LowLevel;

namespace Recorder.Plugins
{
    internal static class MiscTools
    {
        /// <summary>
        /// Any serialization error yields an empty string instead of throwing.
        /// </summary>
        public static string ObjectToJsonString<T>(T obj)
        {
            try
            {
                var serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T), new System.Runtime.Serialization.Json.DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
                using (var stream = new System.IO.MemoryStream())
                {
                    serializer.WriteObject(stream, obj);
                    var buf = stream.ToArray();
                    return System.Text.Encoding.UTF8.GetString(buf);
                }
            }
            catch(Exception)
            {
                return string.Empty;
            }
        }
    }

    public static class VirtualKeyTools
    {
        public static bool IsValidVk(uint vk)
        {
            return (vk != VK_NONE);
        }

        /// <summary>
        /// Focus-changing modifiers override the key lists, so even a letter counts as
        /// focus-changing while they are held.
        /// </summary>
        public static bool IsVkPreservingFocus(uint vk, KeyModifiers modifiers)
        {
            // Let's say that a key with active focus changing modifiers can never preserve the current focus
            if (HasAnyFlag(modifiers, KeyModifiers.FocusChanging))
            {
                return false;
            }

            return IsInFocusPreservingVkRanges(vk) || _focusPreservingVks.Contains(vk);
        }

        public static KeyModifiers AddFlagsFromVkey(this KeyModifiers flags, uint vk)
        {
            if (_modifierAssociations.TryGetValue(vk, out KeyModifiers newFlags)) {
                return flags | newFlags;
            }

            return flags;
        }

        public static KeyModifiers RemoveFlagsFromVkey(this KeyModifiers flags, uint vk)
        {
            if (_modifierAssociations.TryGetValue(vk, out KeyModifiers flagsToRemove))
            {
                return flags & ~flagsToRemove;
            }

            return flags;
        }

        public static bool HasAnyFlag(this KeyModifiers value, KeyModifiers flagsToCheck)
        {
            return ((value & flagsToCheck) != KeyModifiers.None);
        }

        [DllImport("user32.dll", EntryPoint = "MapVirtualKey")]
        private static extern int MapVirtualKey(uint uCode, uint uMapType);

        private static bool IsInFocusPreservingVkRanges(uint vk)
        {
            // Ranges are inclusive on both ends; '0' to 'Z' covers digits, letters and the codes
            // between them.
            return _focusPreservingVkRanges.Any(range => vk >= range.first && vk <= range.last);
        }

        public static string VkToString(uint vk)
        {
            if (_vkToString.TryGetValue(vk, out string s))
            {
                return s;
            }
            else
            {
                // Keys missing from the name table fall back to their mapped character, and then
                // to hex, e.g. a code with no character mapping prints as "vk=0x7B".
                int ch = MapVirtualKey(vk, MAPVK_VK_TO_CHAR);
                if (ch != 0)
                {
                    return string.Format("'{0}'", (char)ch);
                }
                else
                {
                    return string.Format("vk=0x{0:X}", vk);
                }
            }
        }

        public static string VkWithModsToString(uint vk, KeyModifiers mods)
        {
            if (mods != KeyModifiers.None)
            {
                return string.Format("{0} mods=({1})", VkToString(vk), mods);
            }
            else
            {
                return VkToString(vk);
            }
        }

        private static readonly (uint first, uint last)[] _focusPreservingVkRanges =
        {
            ('0', 'Z'),
            (VK_OEM_1, VK_OEM_3),
            (VK_OEM_4, VK_OEM_8)
        };

        private static readonly HashSet<uint> _focusPreservingVks = new HashSet<uint>
        {
            VK_LEFT, VK_RIGHT, VK_UP, VK_DOWN,
            VK_HOME, VK_END, VK_PRIOR, VK_NEXT,
            VK_LSHIFT, VK_RSHIFT, VK_CAPITAL
        };

        /// <summary>
        /// Left and right variants map to the same flag, so releasing one side clears the flag even
        /// while the other side is held.
        /// </summary>
        private static readonly Dictionary<uint, KeyModifiers> _modifierAssociations = new Dictionary<uint, KeyModifiers>
        {
            { VK_LSHIFT, KeyModifiers.Shift }, { VK_RSHIFT, KeyModifiers.Shift },
            { VK_LCONTROL, KeyModifiers.Ctrl }, { VK_RCONTROL, KeyModifiers.Ctrl },
            { VK_LMENU, KeyModifiers.Alt }, { VK_RMENU, KeyModifiers.Alt },
            { VK_LWIN, KeyModifiers.Win }, { VK_RWIN, KeyModifiers.Win }
        };

        private static readonly Dictionary<uint, string> _vkToString = new Dictionary<uint, string>
        {
            { VK_LSHIFT, "LeftShift" }, { VK_RSHIFT, "RightShift" },
            { VK_LCONTROL, "LeftCtrl" }, { VK_RCONTROL, "RightCtrl" },
            { VK_LMENU, "LeftAlt" }, { VK_RMENU, "RightAlt" },
            { VK_LWIN, "LeftWin" }, { VK_RWIN, "RightWin" },
            { VK_LEFT, "Left" }, { VK_UP, "Up" },
            { VK_RIGHT, "Right" }, { VK_DOWN, "Down" },
            { VK_RETURN, "Enter" }, { VK_SPACE, "Space" },
            { VK_TAB, "Tab" }, { VK_BACK, "Backspace" },
            { VK_DELETE, "Delete" }, { VK_ESCAPE, "Esc" }
        };

        // unused key - the deadliest of the keys :(
        private const uint VK_NONE = 0xff;

        private const uint VK_LSHIFT = 0xA0;
        private const uint VK_RSHIFT = 0xA1;
        private const uint VK_LCONTROL = 0xA2;
        private const uint VK_RCONTROL = 0xA3;
        private const uint VK_LMENU = 0xA4;
        private const uint VK_RMENU = 0xA5;
        private const uint VK_LWIN = 0x5B;
        private const uint VK_RWIN = 0x5C;
        private const uint VK_CAPITAL = 0x14;

        private const uint VK_BACK = 0x08;
        private const uint VK_DELETE = 0x2E;
        private const uint VK_END = 0x23;
        private const uint VK_HOME = 0x24;
        private const uint VK_LEFT = 0x25;
        private const uint VK_UP = 0x26;
        private const uint VK_RIGHT = 0x27;
        private const uint VK_DOWN = 0x28;
        private const uint VK_PRIOR = 0x21; // page up
        private const uint VK_NEXT = 0x22;  // page down
        private const uint VK_RETURN = 0x0D;
        private const uint VK_SPACE = 0x20;
        private const uint VK_TAB = 0x09;
        private const uint VK_ESCAPE = 0x1B;

        private const uint VK_OEM_1 = 0xBA;
        private const uint VK_OEM_3 = 0xC0;
        private const uint VK_OEM_4 = 0xDB;
        private const uint VK_OEM_8 = 0xDF;

        private const uint MAPVK_VK_TO_CHAR = 0x2;
    }
}
