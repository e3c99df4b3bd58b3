/*
 * Describes a common popup: body text, the buttons it shows and a modal flag, with factories for
 * the usual OK/Cancel and OK-only layouts.
 */
using System;
using Object = UnityEngine.Object;
using DG.Tweening;
using Red;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Sirenix.OdinInspector;
using UI.Core;
namespace UI.Windows.Popups
{
    public class CommonPopupSettings
    {
        public string Text;
        public ButtonSettings[] Buttons;
        public bool IsModal = false;
        
        /// <summary>
        /// Null labels are kept as null; the window then shows the button type's name instead, such
        /// as "OK" or "Cancel".
        /// </summary>
        public static CommonPopupSettings OkCancel(string text, string ok = null, string cancel = null)
        {
            return new CommonPopupSettings
            {
                Text = text,
                IsModal = false,
                Buttons = new[]
                {
                    new ButtonSettings {Type = ButtonType.OK, Text = ok},
                    new ButtonSettings {Type = ButtonType.Cancel, Text = cancel},
                }
            };
        }

        /// <summary>
        /// One OK button only, so the window hides its cancel button.
        /// </summary>
        public static CommonPopupSettings Ok(string text, string ok = null)
        {
            return new CommonPopupSettings
            {
                Text = text,
                IsModal = false,
                Buttons = new[]
                {
                    new ButtonSettings {Type = ButtonType.OK, Text = ok},
                }
            };
        }
    }
}
