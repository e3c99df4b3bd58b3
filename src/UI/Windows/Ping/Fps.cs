/*
 * Shows frame rate, ping and received traffic on the attached text, refreshed every 1.5 seconds of
 * unscaled time. The PingFps setting enables or disables the component, which stops Update while
 * it is off.
 */
using TMPro;
using UniRx;
using UnityEngine;

namespace UI.Windows.Ping
{
    public class Fps : MonoBehaviour
    {
        private const string Format = "FPS: {0:00} Ping: {1}ms Traff: {2:0.00}mb";
        private const float UpdateInterval = 1.5f;
        
        private TextMeshProUGUI _text;
        private int             _frames;
        private float           _timeleft;


        private void Start()
        {
            _text     = GetComponent<TextMeshProUGUI>();
            _timeleft = UpdateInterval;

            App.Common.Resolve<CSettings>().PingFps.Subscribe(enable => enabled = enable);

            _text.text = string.Format(Format, 0, 0, 0);
        }

        private void Update()
        {
            _timeleft -= Time.unscaledDeltaTime;
            _frames++;

            if (_timeleft > 0d)
                return;

            // FPS is the frame count divided by 1.5, so 90 frames gives 60. Traffic is shown in
            // megabytes of 1048576 bytes.
            _text.text = string.Format(Format, _frames / UpdateInterval, NetworkManager.GetPing(), NetworkManager.GetBytesReceived() / 1048576f);
            _timeleft  = UpdateInterval;
            _frames    = 0;
        }
    }
}
