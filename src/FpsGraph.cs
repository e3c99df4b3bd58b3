/*
 * Counts frames over one-second windows of unscaled time and shows the latest FPS as text. It also
 * plots the last 50 readings on a UI line graph whose scale grows to fit peaks.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class FpsGraph : MonoBehaviour {
    private const int LOG_SIZE = 50;
    private const float INTERVAL = 1f;
    private const float MAX_FPS_LINE_POS = 0.75f; // from 0 to 1

    /// <summary>
    /// These are static, so every FpsGraph shares the same history, and it outlives any one
    /// instance.
    /// </summary>
    private static readonly float[] _fpsLog = new float[LOG_SIZE];
    private static readonly Vector2[] _graphData = new Vector2[LOG_SIZE];

    private TextMeshProUGUI _fpsText;
    private UILineRenderer _graph;
    private int _framesPerInterval;
    private float _graphCap;
    private float _timeleft;

    private void Start() {
        _fpsText = GetComponentInChildren<TextMeshProUGUI>();
        _graph = GetComponentInChildren<UILineRenderer>();
        // Example: a target of 60 FPS gives a cap of 80, so 60 FPS sits at 0.75 of the height. A
        // negative targetFrameRate makes the cap negative, and the peak-based scale takes over.
        _graphCap = Application.targetFrameRate / MAX_FPS_LINE_POS;
        _timeleft = INTERVAL;
        for (int i = 0; i < LOG_SIZE; i++) {
            _graphData[i].x = i / (float) (LOG_SIZE - 1);
        }

        _graph.UseNativeSize = true;
        _graph.RelativeSize = true;
        _graph.Points = _graphData;
    }

    private void Update() {
        _timeleft -= Time.unscaledDeltaTime;
        _framesPerInterval++;

        if (_timeleft > 0)
            return;

        LogFps(_framesPerInterval / INTERVAL);

        _timeleft = INTERVAL;
        _framesPerInterval = 0;
    }

    private void LogFps(float fps) {
        _fpsText.text = "FPS: " + fps.ToString("f0");

        float max = fps;
        // Shifts the history left by one place, dropping the oldest reading. The same pass finds
        // the peak across the kept values and the new one.
        for (int i = 0; i < LOG_SIZE - 1; i++) {
            _fpsLog[i] = _fpsLog[i + 1];
            max = Mathf.Max(max, _fpsLog[i]);
        }

        _fpsLog[LOG_SIZE - 1] = fps;

        float graphMax = Mathf.Max(_graphCap, max / MAX_FPS_LINE_POS);
        for (int i = 0; i < LOG_SIZE; i++) {
            _graphData[i].y = _fpsLog[i] / graphMax;
        }

        _graph.SetAllDirty();
    }
}
