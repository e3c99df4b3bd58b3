/*
 * Presenter that gets or creates the CFpsWindow contract on Start. It then opens or closes that
 * window whenever the PingFps setting changes, so the FPS display follows the setting.
 */
using System;
using Red;
using UI.Core;
using UniRx;
using UnityEngine;
using Sirenix.OdinInspector;

namespace UI.Windows.Ping
{
    public class FpsWindow : MonoBehaviour, IPresenter
    {
        [Required, FoldoutGroup("Components"), SerializeField]
        private Fps _fps;

        public Type ContractType => typeof(CFpsWindow);

        private void Start()
        {
            Bind();
        }

        private void Bind()
        {
            CFpsWindow contract = this.GetOrCreate<CFpsWindow>();

            App.Common.Resolve<CSettings>().PingFps.Subscribe(show =>
            {
                if (show)
                    contract.Open();
                else
                    contract.Close();
            });
        }
    }
}
