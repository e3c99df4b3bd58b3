/*
 * Draws a mesh with its own texture and tint by passing them through a MaterialPropertyBlock
 * instead of editing the shared material. Resolve finds the MeshRenderer and builds the block
 * once, seeded with the current values. The texture and color setters then rewrite one block entry
 * and reapply the whole block. Resolve must run before any setter or refresh, since those use
 * _renderer and _propertyBlock directly.
 */
using UnityEngine;
using Attributes;

	[RequireComponent(typeof(MeshRenderer))]
	public class CellRenderer : MonoBehaviour {
	    [SerializeField] private Texture2D _texture;
        public Texture2D texture {
            get => _texture;
            set {
                // Skipping an equal value avoids reapplying the block for no change.
                if (_texture == value) return;
                _texture = value;
                RefreshTexture();
            }
        }

        [SerializeField] private Color _color;
        public Color color
        {
	        get => _color;
	        set
	        {
		        if (_color == value) return;
		        _color = value;
		        RefreshColor();
	        }
        }

        /// <summary>
        /// These values reach the renderer only through RefreshSortingOrder, which the shown code
        /// calls from OnValidate alone.
        /// </summary>
        [SortingLayer, SerializeField] private int _sortingLayerId;
        [SerializeField] private int _sortingOrder;

        private MeshRenderer _renderer;
        private MaterialPropertyBlock _propertyBlock;

		void Awake() {
			Resolve();
		}
		
		void OnValidate() {
			Resolve();
			RefreshSortingOrder();
			RefreshTexture();
			RefreshColor();
		}

		void Resolve() {
			if (_renderer == null) _renderer = GetComponent<MeshRenderer>();
			// Both properties are seeded here, so a later refresh of one keeps the other in the
			// block.
			if (_propertyBlock == null) {
				_propertyBlock = new MaterialPropertyBlock();
				_propertyBlock.SetTexture("_MainTex", _texture);
				_propertyBlock.SetColor("_Color", _color);
				_renderer.SetPropertyBlock(_propertyBlock);
			}
		}

		void SetPropertyBlock (MaterialPropertyBlock propertyBlock) {
			_renderer.SetPropertyBlock(propertyBlock);
		}

		void RefreshSortingOrder () {
			_renderer.sortingLayerID = _sortingLayerId;
			_renderer.sortingOrder = _sortingOrder;
		}
		
		void RefreshTexture () {
			_propertyBlock.SetTexture("_MainTex", _texture);
			SetPropertyBlock(_propertyBlock);
		}

		void RefreshColor()
		{
			_propertyBlock.SetColor("_Color", _color);
			SetPropertyBlock(_propertyBlock);
		}
	}
