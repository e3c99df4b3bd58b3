/*
 * Applies a background choice: each Select sets the renderer material for that Back, saves it to
 * settings and reports it through Selected.
 */
using System.Collections.Generic;
using static App;
using Red;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;

namespace Managers
{
    public class BackgroundManager : SerializedMonoBehaviour
    {
        [Required, SerializeField] private Renderer _backRenderer;
        [Required, SerializeField] private Dictionary<Back, Material> _backgrounds = new Dictionary<Back, Material>();

        private CBackgroundManager _contract;
 
        public void Awake() => Bind();
 
        private void Bind()
        {
            _contract = this.GetOrCreate<CBackgroundManager>();
            Common.Register(_contract);
            _contract.Select.Subscribe(Select);
            // Replays the saved choice so that the renderer and Selected match settings at
            // startup.
            _contract.Select.Execute(SettingsManager.back);
        }

        private void Select(Back back)
        {
            SettingsManager.back = back;
            // A Back missing from the dictionary keeps the old material, but it is still saved and
            // reported.
            if (_backgrounds.ContainsKey(back)) _backRenderer.material = _backgrounds[back];
            _contract.Selected.Value = back;
        }
    }
}
