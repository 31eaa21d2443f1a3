using System;
using System.Collections.Generic;
using System.Drawing;
using Newtonsoft.Json;
using UiPath.Recorder.Contracts.Canonical;
using UiPath.Recorder.Contracts.LowLevel;

namespace Recorder.Plugins
{
    /// <summary>
    /// Reports all the info required by the consumer to create an activity in the designer.
    /// </summary>
    public class UiNodeRecData : LowLevelRecData
    {
        public int LatencyMs { get; private set; }
        public KeyModifiers ModifierFlags { get; private set; }
        public int WindowHandle { get; private set; }
        public int TopWindowHandle { get; private set; }
        public string Selector { get; private set; }
        public Rectangle ScreenRectangle { get; private set; }
        public Dictionary<string, string> Attributes { get; private set; }
        public WindowType SuggestedWindowType { get; private set; }

        /// <summary>
        /// Null unless the event was a mouse event with a valid type; KbEventInfo follows the same
        /// rule for keyboard events.
        /// </summary>
        public MouseEventArgs MouseEventInfo
        {
            get
            {
                if (_eventInfo != null)
                {
                    MouseEventArgs mouseInfo = _eventInfo as MouseEventArgs;
                    if (mouseInfo != null && mouseInfo.Type != MouseType.Invalid)
                    {
                        return mouseInfo;
                    }
                }

                return null;
            }
        }

        public KbEventArgs KbEventInfo
        {
            get
            {
                if (_eventInfo != null)
                {
                    KbEventArgs kbInfo = _eventInfo as KbEventArgs;
                    if (kbInfo != null && kbInfo.Type != KbType.Invalid)
                    {
                        return kbInfo;
                    }
                }

                return null;
            }
        }

        public UiNodeRecData(TaskMiningInfo tmInfo, LowLevelEventArgs eventInfo, KeyModifiers modifierFlags, int latencyMs)
            : base(0)     // The magic number is not really useful..
        {
            // The rect is left, top, right, bottom; any other length gives an empty rectangle. For
            // example, [10,20,110,70] gives width 100 and height 50.
            ScreenRectangle = (tmInfo.ScreenRect.Length == 4)
                ? Rectangle.FromLTRB(tmInfo.ScreenRect[0], tmInfo.ScreenRect[1], tmInfo.ScreenRect[2], tmInfo.ScreenRect[3])
                : Rectangle.Empty;
            WindowHandle = tmInfo.Hwnd;
            TopWindowHandle = tmInfo.TopHwnd;
            Selector = tmInfo.Selector;
            Attributes = tmInfo.Attributes;
            // The raw window type is cast without range checking.
            SuggestedWindowType = (WindowType)tmInfo.SuggestedWindowType;

            _eventInfo = eventInfo;
            ModifierFlags = modifierFlags;
            LatencyMs = latencyMs;
        }

        #region ILowLevelRecData overrides
        public override string AsJson()
        {
            // All public properties are serialized, including the event info accessors.
            return JsonConvert.SerializeObject(this);
        }
        #endregion // ILowLevelRecData

        #region Private members
        private LowLevelEventArgs _eventInfo = null;
        #endregion
    }
}
