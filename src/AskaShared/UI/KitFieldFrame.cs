using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace AskaShared.UI
{
    /// <summary>
    /// A thin white frame drawn around input fields and tinted by the field's state.
    /// </summary>
    internal static class KitFieldFrame
    {
        /// <summary>
        /// With an 8px texture and 2px borders, the sliced centre is a 4px transparent square.
        /// </summary>
        private const Int32 Size = 8;        // square texture size
        private const Int32 BorderWidth = 2; // px, the frame's own
        private const Single PixelsPerUnit = 100f;

        private static Sprite _sprite;

        /// <summary>
        /// Made on first use and shared by every frame.
        /// </summary>
        internal static Sprite Sprite => _sprite ?? (_sprite = Create());

        /// The frame colour at rest.
        internal static readonly Color RestColor = new Color(0.506f, 0.596f, 0.565f);

        /// <summary>
        /// A stretched, sliced frame image in white with no centre fill, under
        /// <paramref name="parent"/>. It does not catch raycasts.
        /// </summary>
        internal static Image Add(Transform parent)
        {
                    RectTransform rect = UiParts.NewRect("Frame", parent);
                    UiParts.Stretch(rect);
                    var image = rect.gameObject.AddComponent<Image>();
                    image.sprite = Sprite;
                    image.type = Image.Type.Sliced;
                    image.fillCenter = false;
                    // The field underneath must still receive clicks through the frame.
                    image.raycastTarget = false;
                    // White so the tint colours of the field show unchanged.
                    image.color = Color.white;
                    return image;
        }

        /// <summary>
        /// Wraps a game input field in the frame and makes the frame its tinted graphic, coloured
        /// by the field's state.
        /// </summary>
        internal static void Frame(TMP_InputField field, Color focus)
        {
            Image image = Add(field.transform);
            // First sibling, so the frame draws behind the field's text.
            image.transform.SetAsFirstSibling();
            // The frame becomes the graphic the colour tint acts on, so it alone changes colour
            // with state.
            field.targetGraphic = image;

            field.transition = Selectable.Transition.ColorTint;
            ColorBlock colors = field.colors;
            colors.normalColor = RestColor;
            colors.highlightedColor = Color.white;   // the pointer over a field at rest
            colors.pressedColor = focus;
            colors.selectedColor = focus;
            colors.disabledColor = RestColor;
            colors.colorMultiplier = 1f;
            colors.fadeDuration = 0.1f;
            field.colors = colors;
        }

        /// <summary>
        /// Border pixels on a transparent centre, sliced at the border width.
        /// </summary>
        private static Sprite Create()
        {
            var texture = new Texture2D(Size, Size, TextureFormat.RGBA32, mipChain: false)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp,
            };

            var pixels = new Color[Size * Size];
            for (Int32 y = 0; y < Size; y++)
            {
                for (Int32 x = 0; x < Size; x++)
                {
                    // A pixel is border when it lies within BorderWidth of any edge: columns and
                    // rows 0-1 and 6-7 of 8.
                    Boolean border = x < BorderWidth || y < BorderWidth || x >= Size - BorderWidth || y >= Size - BorderWidth;
                    pixels[y * Size + x] = border ? Color.white : Color.clear;
                }
            }

            texture.SetPixels(pixels);
            texture.Apply();
            // HideAndDontSave keeps the shared texture across scene loads and out of scene
            // cleanup.
            texture.hideFlags = HideFlags.HideAndDontSave;

            var rect = new Rect(0f, 0f, Size, Size);
            var border4 = new Vector4(BorderWidth, BorderWidth, BorderWidth, BorderWidth);
            // The border values make the slicing keep the 2px edges at fixed size when stretched.
            var sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), PixelsPerUnit, 0u, SpriteMeshType.FullRect, border4);
            sprite.hideFlags = HideFlags.HideAndDontSave;
            return sprite;
        }
    }
}
