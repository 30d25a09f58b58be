/*
 * Copies one of the game's scroll views, empties its content and turns that content into a
 * top-to-bottom stack of rows. The stack's height follows its children, so the scroll range
 * matches whatever rows are added later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace AskaShared.UI
{
    internal static class KitScrollPage
    {
        /// <summary>
        /// A copy of one of the game's ScrollRects with its content emptied and laid out as a
        /// plain vertical stack whose height fits its children. The gamepad scroll behaviour is
        /// removed.
        /// </summary>
        internal static ScrollRect Build(Transform source, Transform parent)
        {
                    var scroll = UiParts.CloneInto(source, parent);
                    UiParts.Strip(scroll, "GamepadScrollBehaviour");

                    var rect = scroll.GetComponent<ScrollRect>()
                        ?? throw new InvalidOperationException($"'{source.name}' has no ScrollRect.");
                    var content = rect.content
                        ?? throw new InvalidOperationException($"The ScrollRect of '{source.name}' has no content.");

                    // Going from the last child down keeps each remaining index valid while the
                    // count shrinks, and the immediate destroy leaves no old rows for this frame's
                    // layout.
                    for (Int32 i = content.childCount - 1; i >= 0; i--)
                        {
                            UnityEngine.Object.DestroyImmediate(content.GetChild(i).gameObject);
                        }

                    // An existing group on the copied content is reused and overwritten, not
                    // stacked with a second one.
                    var layout = content.GetComponent<VerticalLayoutGroup>() ?? content.gameObject.AddComponent<VerticalLayoutGroup>();
                    layout.childControlWidth = true;
                    layout.childControlHeight = true;
                    layout.childForceExpandWidth = true;
                    // Rows fill the width but keep their own preferred heights instead of being
                    // stretched to share the view.
                    layout.childForceExpandHeight = false;
                    layout.childAlignment = UnityEngine.TextAnchor.UpperLeft;
                    layout.spacing = 0f;
                    layout.padding = new UnityEngine.RectOffset(0, 0, 0, 0);

                    var fitter = content.GetComponent<ContentSizeFitter>() ?? content.gameObject.AddComponent<ContentSizeFitter>();
                    fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
                    // The content's height becomes the sum of the rows' preferred heights, while
                    // its width is left to its anchors.
                    fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

                    return rect;
        }
    }
}
