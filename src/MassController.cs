/*
 * Pooled mass cell that draws a mass skin's sprite in its texture color, and reports the skin and
 * its real color.
 */
using UnityEngine;
using Battle.CellsControllers;
using Battle.Skins;
using MiriZa.SDK.Pooling;
using Scriptable;

public class MassController : ManualMovementCell, IPooled<MassController> {
    public PoolEntry<MassController> PoolEntry { get; set; }
    [SerializeField] private SpriteRenderer _spriteRenderer;
    private SkinData _skinData;

    public override void ReturnToPool() {
        _state = CellState.Pooled;
        PoolEntry.Pool.Return(this);
    }

    public override void SetSkin(SkinData skinData) {
        var db = GameBoardBase.instance.SkinsDatabase;

        // This cast throws unless skinData is a MassSkinData.
        var massSkinData = (MassSkinData)skinData;
        var sr = _spriteRenderer;
        var realSprite = db.GetSpriteOrNull(massSkinData.Skin);
        // An unknown skin falls back to the default sprite. The stored skin data is rebuilt as the
        // default skin with the original RealColor, so GetSkin matches what is drawn.
        if (realSprite == null) {
            realSprite = db.GetSpriteOrNull(MassSkin.Default);
            skinData = massSkinData = new MassSkinData(MassSkin.Default, skinData.RealColor);
        }
        sr.sprite = realSprite;
        sr.color = massSkinData.TextureColor;
        _skinData = skinData;
    }

    public override SkinData GetSkin() {
        return _skinData;
    }

    public override Color GetColor() {
        return _skinData.RealColor;
    }

    public override bool IsVisible() {
        return _spriteRenderer.isVisible;
    }
}
