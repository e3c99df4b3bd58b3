using System;
using UnityEngine;
using Random = UnityEngine.Random;
using Battle.CellsControllers;
using MiriZa.SDK.Pooling;

public class PlayerController : DeformableController, IPooled<PlayerController> {
	public TextMesh MassText;                  // Текст с массой
	public TextMesh MassTextShadow;            // Тень от текста с массой
	public TextMesh NickText;                  // Ник ячейки
	public TextMesh NickTextShadow;            // Тень от Ника ячейки
	public bool isMe => OwnerId == GameBoard.PlayerId;      // является ли ячейка нашей
	public bool isMyspectateTarget => GameBoard.IsSpectator && OwnerId == GameBoard.SpectatePlayerId;  // наблюдаем ли мы за этим пользователем

    private Renderer _nickRenderer;
	private Vector3 _originalNickScale;                     // Оригинальный размер ника
	private Vector3 _originalNickShadowScale;               // Оригинальный размер тени от ника


	protected override void Awake() {
		base.Awake();
		_nickRenderer = NickText.GetComponent<Renderer>();
		_originalNickScale = NickText.transform.localScale;
		_originalNickShadowScale = NickTextShadow.transform.localScale;
	}

	// Инициализация описания свойств игрока
	public override void Init(SpawnObjects.SpawnData data) {
		base.Init(data); 
		OwnerId = data.OwnerId;

		// The text is written only while visible; HideMass refreshes it when it is shown again.
		if(MassText.gameObject.activeSelf) {
			MassTextShadow.text = MassText.text = Mass.ToString();
		}
		massShowBooster = GameBoard.accInfo.isShowMass();
	}

	public override void AddMass(int mass) {
		base.AddMass(mass);
		if(MassText.gameObject.activeSelf) {
			MassTextShadow.text = MassText.text = Mass.ToString();
		}
	}

	// Выставление ника ячейки
	public void SetNick(string nick, Color color) {
		nickIsEmpty = string.IsNullOrEmpty(nick);
		if(!nickIsEmpty) {
			NickText.text = NickTextShadow.text = nick;
			NickText.color = color;
			MassText.color = color;
			// Measured before scaling, so the renderer bounds must reflect the text just assigned.
			var meshSize = _nickRenderer.bounds.size.x;
			// Ratio of rendered text width to its world scale, i.e. width in unscaled units. Names
			// wider than 12 are shrunk proportionally, so 24 gives factor 0.5.
			var scaleCoef = meshSize/NickText.transform.lossyScale.x;
			var koeff = 1f;
			if(scaleCoef > 12f)  koeff = 12f / scaleCoef;

			NickText.transform.localScale = _originalNickScale*koeff;
			NickTextShadow.transform.localScale = _originalNickShadowScale*koeff;
		}
		RefreshTextVisiblity();
	}

	// Выставление указателя того, являемся ли мы пользователем приобретшим Масс детектор и способен ли ищем видеть массу ячейки или нет
	public void SetMassShowBooster(bool show) {
		massShowBooster = show;
		RefreshTextVisiblity();
	}

	public override void Stop() {
		base.Stop();
		// Minus one marks a stopped cell, and RefreshTextVisiblity hides all text for it.
		OwnerId = -1;
		RefreshTextVisiblity();
	}

	protected override void ResortRenderOrder(float orderByRadius, bool forced) {
		base.ResortRenderOrder(orderByRadius, forced);
		// A radius change can cross the camera thresholds, so visibility is rechecked after each
		// re-sort.
		RefreshTextVisiblity();
	}

	private void RefreshTextVisiblity() {
		if (OwnerId == -1) { // стоп игры, никнейм и масса ячееек скрыты
			HideAll(true);
		} else {
			// Mass is shown only to the owner or to a player with the mass booster, and only once
			// the cell is large enough on screen.
			var isMetOption = (massShowBooster || isMe) && CameraWorldRaycaster.IsMassVisible(this);
			var isNickVisible = !nickIsEmpty && CameraWorldRaycaster.IsNickVisible(this);
			HideMass(!isMetOption);
			HideNick(!isNickVisible);
		}
	}

	private void HideAll(bool hide) {
		HideNick(hide);
		HideMass(hide);
	}

	private void HideNick(bool hide) {
		// Returns early when already in the requested state, which avoids redundant SetActive
		// calls.
		if (NickText.gameObject.activeSelf != hide) return;
		NickText.gameObject.SetActive(!hide);
		NickTextShadow.gameObject.SetActive(!hide);
	}

	private void HideMass(bool hide) {
		if (MassText.gameObject.activeSelf != hide) return;
		MassText.gameObject.SetActive(!hide);
		MassTextShadow.gameObject.SetActive(!hide);
		// при показе ячейки, масса обновляется, при скрытии нет
		if(!hide) MassTextShadow.text = MassText.text = Mass.ToString();
	}

    #region IPooled implementation

    public PoolEntry<PlayerController> PoolEntry { get; set; }

    public override void ReturnToPool() {
        // The state is set before returning to the pool, so the pool never holds a cell in an
        // active state.
        _state = CellState.Pooled;
        PoolEntry.Pool.Return(this);
    }
    #endregion

    #region For editor
    public void ShowMass(bool val) {
        HideMass(!val);
    }
    #endregion

    public int OwnerId = -1;             // Id пользователя владельца ячейки
	private bool massShowBooster = false;	        // Является ли пользователь пользователем с включенным масс детектором.
	private bool nickIsEmpty = false;		        // Является ли ник ячейки пустой строкой
}
