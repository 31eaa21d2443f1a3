using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using UiPath;
using UiPath.Recorder.Contracts;
using UiPath.Recorder.Contracts.LowLevel;

namespace Recorder.Plugins
{
    using ValueTupleUiTaskMiningFlags = ValueTuple<string, UiTaskMiningFlags>;

    [Guid("E02FB2E4-120B-490B-8A43-65B6F013F1EA")]
    [DependsOn(null, new Type[] { })]
    public class DriverPlugin : LowLevelPluginImpl
    {
        public DriverPlugin() { }

        public override event EventHandler<RecEventArgs> RecEvent;

        // Keyboard path: the modifier state is updated after notification, so the event is
        // reported with the modifiers held before this key, e.g. the Ctrl keydown itself is
        // reported without Ctrl.
        public override PluginReply OnKbEvent(KbEventArgs e)
        {
            if (!PreFilterKbEvent(e))
            {
                return PluginReply.Next;
            }

            TaskMiningMethod taskMiningMethod = GetTaskMiningMethodFromKbEvent(e);

            if (taskMiningMethod != null)
            {
                NotifyRecorderEvent(e, taskMiningMethod);
            }

            UpdateModifierState(e);

            return PluginReply.Next;
        }

        public override PluginReply OnMouseEvent(MouseEventArgs e)
        {
            if (!PreFilterEvent(e))
            {
                return PluginReply.Next;
            }

            TaskMiningMethod taskMiningMethod = GetTaskMiningMethodFromMouseEvent(e);

            if (taskMiningMethod != null)
            {
                // The focus cache is cleared before notification, so a later keystroke after a
                // click re-reads the focused element instead of reusing the pre-click one.
                ResetCachedInfoFromFocus();
                NotifyRecorderEvent(e, taskMiningMethod);
            }
            // We want to reset the cached info also for events whose flow we don't allow
            // to proceed (despite having passed the filter), in order to prevent events
            // associated with the cached info from being blocked.
            else if (e.Type != MouseType.MouseWheel)
            {
                ResetCachedInfoFromFocus();
            }

            return PluginReply.Next;
        }

        private bool PreFilterKbEvent(KbEventArgs e)
        {
            if (!VirtualKeyTools.IsValidVk(e.VkCode))
            {
                return false;
            }

            return PreFilterEvent(e);
        }

        private bool PreFilterEvent(LowLevelEventArgs e)
        {
            // A stored SkipSelectorGeneration flag set to true makes the plugin pass the event on
            // without capturing anything.
            if (e.Store.Get(SKIP_SELECTOR_GENERATION_FLAG, out bool skipSelectorGeneration) && skipSelectorGeneration)
            {
                return false;
            }

            return true;
        }

        // Explicit store requests win; otherwise only key-down events capture, so key-up events
        // produce no info here.
        private TaskMiningMethod GetTaskMiningMethodFromKbEvent(KbEventArgs kbInfo)
        {
            TaskMiningMethod taskMiningMethod = GetTaskMiningExplicitMethod(kbInfo);

            if (taskMiningMethod != null)
            {
                return taskMiningMethod;
            }

            if (IsKeyDown(kbInfo.Type))
            {
                // Capture => Task/Trigger
                return () => GetTaskMiningInfoFromFocus(kbInfo);
            }

            return null;
        }

        private TaskMiningMethod GetTaskMiningMethodFromMouseEvent(MouseEventArgs mouseInfo)
        {
            TaskMiningMethod taskMiningMethod = GetTaskMiningExplicitMethod(mouseInfo);

            if (taskMiningMethod != null)
            {
                return taskMiningMethod;
            }

            // Only click types capture; moves and wheel events produce no info unless explicitly
            // requested.
            if (mouseInfo.Type == MouseType.LeftClick || mouseInfo.Type == MouseType.RightClick ||
                mouseInfo.Type == MouseType.MiddleClick)
            {
                // Capture => Task
                return () =>
                {
                    return UiNodeWrapper.TaskMiningInfoFromScreenPoint(mouseInfo.Point.X, mouseInfo.Point.Y, GetTaskMiningFlags(mouseInfo));
                };
            }

            return null;
        }

        // Focus requests take precedence over point requests when both are stored. Keyboard events
        // go through the cached focus path; other events query input focus directly.
        private TaskMiningMethod GetTaskMiningExplicitMethod(LowLevelEventArgs e)
        {
            // Capture => Highlight or Input/Validation
            if (e.Store.Get(GET_INFO_FROM_FOCUS_FLAG, out bool getInfoFromFocus) && getInfoFromFocus)
            {
                if (e is KbEventArgs kbInfo)
                {
                    return () => GetTaskMiningInfoFromFocus(kbInfo);
                }

                return () => UiNodeWrapper.TaskMiningInfoFromInputFocus(GetTaskMiningFlags(e));
            }

            if (e.Store.Get(GET_INFO_FROM_POINT_FLAG, out Point screenPoint))
            {
                return () => UiNodeWrapper.TaskMiningInfoFromScreenPoint(screenPoint.X, screenPoint.Y, GetTaskMiningFlags(e));
            }

            return null;
        }

        private void NotifyRecorderEvent(LowLevelEventArgs eventInfo, TaskMiningMethod method)
        {
            // Null info means nothing was found, and no event is raised.
            TaskMiningInfo taskMiningInfo = GetTaskMiningInfoAndLatency(method, out int getTaskMiningInfoLatencyMs);

            if (taskMiningInfo == null)
                return;

            var recData = new UiNodeRecData(taskMiningInfo, eventInfo, _modifierFlags, getTaskMiningInfoLatencyMs);
            StoreUrl(recData, eventInfo);

            RecEvent?.Invoke(this, new RecEventArgs(this) { RecData = recData });
        }

        // Latency measures only the info lookup, not the notification.
        private static TaskMiningInfo GetTaskMiningInfoAndLatency(TaskMiningMethod method, out int out_latencyMs)
        {
            var sw = Stopwatch.StartNew();
            TaskMiningInfo info = method();
            sw.Stop();
            out_latencyMs = (int)sw.ElapsedMilliseconds;
            return info;
        }

        // Focus cache: the first lookup caches only for focus-preserving keys; while cached, fresh
        // lookups run up to SAME_FOCUS_SELECTOR_TARGET_COUNT matching times, after which the
        // cached info is returned without querying. With a count of 2, the third keystroke onward
        // reuses the cache.
        private TaskMiningInfo GetTaskMiningInfoFromFocus(KbEventArgs kbInfo)
        {
            uint vk = kbInfo.VkCode;
            UiTaskMiningFlags flags = GetTaskMiningFlags(kbInfo);

            if (_cachedInfoFromFocus == null)
            {
                TaskMiningInfo taskMiningInfo = UiNodeWrapper.TaskMiningInfoFromInputFocus(flags);
                if (taskMiningInfo == null)
                {
                    return null;
                }

                if (VirtualKeyTools.IsVkPreservingFocus(vk, _modifierFlags))
                {
                    SetCachedInfoFromFocus(taskMiningInfo);
                }
                return taskMiningInfo;
            }

            if (_sameFocusSelectorCount < SAME_FOCUS_SELECTOR_TARGET_COUNT)
            {
                TaskMiningInfo taskMiningInfo = UiNodeWrapper.TaskMiningInfoFromInputFocus(flags);
                if (taskMiningInfo == null)
                {
                    return null;
                }

                // ++_sameFocusSelectorCount ensures the cached selector will be used at most
                // SAME_FOCUS_SELECTOR_TARGET_COUNT times in a row before ignoring it.
                // This gives a chance to switch to the new selector if the cached one was wrong.
                if (taskMiningInfo.IsEqualTo(_cachedInfoFromFocus))
                {
                    ++_sameFocusSelectorCount;
                    return _cachedInfoFromFocus;
                }

                // A different element replaces the cache and restarts the count at zero.
                SetCachedInfoFromFocus(taskMiningInfo);
                return taskMiningInfo;
            }

            TaskMiningInfo cachedInfo = _cachedInfoFromFocus;
            // Don't reset cached info if the currently pressed key comes with modifier flags
            // like in CTRL + C. In this case we want to reuse the cached info on KeyUp,
            // although it won't be on focus anymore.
            if (!VirtualKeyTools.IsVkPreservingFocus(vk, _modifierFlags))
            {
                ResetCachedInfoFromFocus();
            }
            return cachedInfo;
        }

        private UiTaskMiningFlags GetTaskMiningFlags(LowLevelEventArgs e)
        {
            UiTaskMiningFlags flags = UiTaskMiningFlags.None;
            // Each store key set to true adds its flag; missing or false keys add nothing.
            foreach ((string storeKey, UiTaskMiningFlags outFlag) in s_taskMiningFlagsMapping)
            {
                if (e.Store.Get(storeKey, out bool enableIndex) && enableIndex)
                {
                    flags |= outFlag;
                }
            }
            return flags;
        }

        private void UpdateModifierState(KbEventArgs kbInfo)
        {
            if (IsKeyDown(kbInfo.Type))
            {
                // Only the keys in the modifier table change the state; other keys leave it
                // unchanged.
                _modifierFlags = _modifierFlags.AddFlagsFromVkey(kbInfo.VkCode);
            }
            else if (IsKeyUp(kbInfo.Type))
            {
                _modifierFlags = _modifierFlags.RemoveFlagsFromVkey(kbInfo.VkCode);
            }
        }

        private void SetCachedInfoFromFocus(TaskMiningInfo newInfo)
        {
            _cachedInfoFromFocus = newInfo;
            _sameFocusSelectorCount = 0;
        }

        private void ResetCachedInfoFromFocus()
        {
            SetCachedInfoFromFocus(null);
        }

        private bool IsKeyDown(KbType type) =>
            type == KbType.KeyDown || type == KbType.SystemKeyDown;

        private bool IsKeyUp(KbType type) =>
            type == KbType.KeyUp || type == KbType.SystemKeyUp;

        private void StoreUrl(UiNodeRecData data, LowLevelEventArgs e)
        {
            // The browser URL is published into the event store so later consumers of the same
            // event can read it.
            if (data.Attributes != null && data.Attributes.ContainsKey("url"))
            {
                e.Store.Set(DriverSharedData.BrowserUrlStoreKey, data.Attributes["url"]);
            }
        }

        #region Private consts

        private static string SKIP_SELECTOR_GENERATION_FLAG = "SkipSelectorGeneration";

        private static string GET_INFO_FROM_FOCUS_FLAG = "GetInfoFromFocusOnNextEvent";

        private static string GET_INFO_FROM_POINT_FLAG = "GetInfoFromPointOnNextEvent";

        private static ValueTupleUiTaskMiningFlags[] s_taskMiningFlagsMapping = {
            // Indexing methods informed by stored values:
            new("Enable_ComputeIndex_IE", UiTaskMiningFlags.Index_WindowsSAX),
            new("Enable_ComputeIndex_BrowserExt", UiTaskMiningFlags.Index_BrowserExtension),
            new("Enable_ComputeIndex_Java", UiTaskMiningFlags.Index_JavaAccessBridge),
            new("Enable_ComputeIndex_SAP", UiTaskMiningFlags.Index_SapScripting),
            new("Enable_ComputeIndex_Remote", UiTaskMiningFlags.Index_Remote),
            new("Enable_ComputeIndex_Uia", UiTaskMiningFlags.Index_Uia),

            // Allow enabling extensions:
            new("Enable_BrowserExtensions", UiTaskMiningFlags.EnableExtension_Browser),
            new("Enable_JavaExtension", UiTaskMiningFlags.EnableExtension_Java),
            new("Enable_RemoteExtension", UiTaskMiningFlags.EnableExtension_Remote)
        };

        // Number of consecutive matching lookups before the cached focus info is trusted without
        // querying.
        private static int SAME_FOCUS_SELECTOR_TARGET_COUNT = 2;

        #endregion

        #region Private delegates

        private delegate TaskMiningInfo TaskMiningMethod();

        #endregion

        #region Private members

        private TaskMiningInfo _cachedInfoFromFocus = null;
        private KeyModifiers _modifierFlags = KeyModifiers.None;
        private int _sameFocusSelectorCount = 0;

        #endregion
    }
}
