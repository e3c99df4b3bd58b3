/*
 * Registers a CGameManager contract with App.Common, then ties its reactive streams to app
 * behaviour. The FPS stream sets the target frame rate right away. Once the contract, UI manager
 * and popup resolve, the spectate, menu, high-score and update signals drive game-state changes,
 * popups, social calls and achievements. LateUpdate maps the Escape key onto the same contract
 * according to the game state.
 */
using System;
using Network;
using UI.Core;
using UI.Windows.Popups;
using UniRx;
using Red;
using UniRx.Async;
using UnityEngine;
using Managers.Timer;
using MiriZa.SDK.Localization;

namespace Battle.Manager
{
    public class GameManager : MonoBehaviour
    {
        private CGameManager _contract;
        
        private CUIManager _uiManager;
        private CCommonPopup _popup;
        
        
        private async void Awake()
        {
            _contract = this.GetOrCreate<CGameManager>();
            App.Common.Register(_contract);
            
            
            Bind();
        }

        
        
        /// <summary>
        /// The FPS subscription is made before awaiting the contract, so frame-rate values apply
        /// while the rest resolves. _uiManager and _popup stay null until the awaits finish.
        /// </summary>
        private async void Bind()
        {
            _contract.Fps
                .Where(u => u.HasValue)
                .Select(u => u.Value)
                .Subscribe(fps => Application.targetFrameRate = fps);
            await _contract;

            _uiManager = await App.UI.ResolveManager();
            _popup = await App.UI.ResolveWindow<CCommonPopup>();
            
            _contract.Spectate.Subscribe(Spectate);
            _contract.Menu.Subscribe(unit => ExitToMenu());
            
            _contract.HiScore.Subscribe(NewHiScore);
            _contract.SubmitHiScore.Subscribe(SubmitHiScore);
            
            _contract.UpdateRequired.Subscribe(unit => UpdatePopup());
            
        }

        private void Spectate(Unit unit) =>_contract.GameState.Value = GameState.Spectator;
        
        /// <summary>
        /// A spectator goes straight to MenuConnected. A player must confirm, and Ok only sends
        /// RequestSpectate rather than changing the state here.
        /// </summary>
        private async void ExitToMenu()
        {
            if (_contract.GameState.Value == GameState.Spectator)
                _contract.GameState.Value = GameState.MenuConnected;
            else
            {
                var settings = CommonPopupSettings.OkCancel(TranslationManager.GetTranslation("popup.exittomenu"), null, null);
                var result = await _popup.OpenAndResultAsync(settings, ObserveWindowStage.Closing);
                if(result == CommonPopupResult.Ok) NetworkManager.Instance.SendPacket(new RequestSpectate());
            }
        }
        private async void UpdatePopup()
        {
            var settings = CommonPopupSettings.Ok(TranslationManager.GetTranslation("popup.update"), null);
            // The app quits only after the popup has closed, whatever was chosen.
            await _popup.OpenAndResultAsync(settings, ObserveWindowStage.Closed);
            Application.Quit();
        }
        
        private void LateUpdate()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                HandleBackButton();
            }
        }

        private void HandleBackButton()
        {
            var currentGameState = _contract.GameState.Value;
            switch (currentGameState)
            {
                case GameState.Gameplay:
                case GameState.Spectator:
                    // With no window open, Escape quits during play or spectating. In Death or
                    // Victory it fires the Menu command, which Bind routes to ExitToMenu. Other
                    // states ignore it.
                    if (_uiManager.WindowsStackSize.Value < 1)
                    {
                        Application.Quit();
                    }
                    break;
                
                case GameState.Death:
                case GameState.Victory:
                    if (_uiManager.WindowsStackSize.Value < 1)
                    {
                        _contract.Menu.Execute();
                    }
                    break;
            }
        }
        
        

        private void NewHiScore(int score)
        {
            // A score of exactly 1000 is not reported as a record here, but it still passes
            // SubmitHiScore's check.
            if (score <= 1000) return;
            SocialWebManager.NewRecord(score);
        }
        
        private void SubmitHiScore(int hiScore)
        {
            if (hiScore < 1000) return;
            SocialWebManager.Finish();
            // Scores of 150000 or more only call Finish. Below that, the achievement commit runs
            // after a one-second delay and MaxScore keeps the larger value, so a stored 5000 stays
            // 5000 against 3000.
            if (hiScore < 150000)
            {
                TimerManager.DelayedAction(() => AchievementManager.GetInstance().CommitScore(hiScore), 1f);
            
                var currentMaxScore = PlayerPrefs.GetInt("MaxScore", 0);
                PlayerPrefs.SetInt("MaxScore", Mathf.Max(hiScore, currentMaxScore));
            }
        }
    }
}
