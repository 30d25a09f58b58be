using System;
using System.Collections.Generic;
using AskaSettingsPlus.Core;
using AskaShared.UI;
using SandSailorStudio.UI;
using SandSailorStudio.WorldGen;
using SSSGame;
using SSSGame.Localization;
using SSSGame.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace AskaSettingsPlus;

// The whole screen in one canvas, above the title screen: the world setup screen's page cloned, with
// the game's own components stripped. The tab row and the buttons are the game's own; the rest is the
// kit's, plus the per-option rows.
internal sealed partial class SettingsScreen
{
    internal const int SortingOrder = 32000;
    private const float WheelStep = 30f;
    private const float OpenLimitSeconds = 3f;
    private const float ButtonGap = 8f;
    private const string BackButtonName = "ButtonBack";
    private const string ResetButtonName = "ButtonReset";
    private const float NoteGap = 6f;
    private const float NoteSideMargin = 20f;
    private const float NoteLineHeight = 20f;
    private const float NoteTextSize = 16f;
    private const float TooltipGap = 8f;
    private const float GlyphGap = 6f;
    private const float GlyphEdgeMargin = 6f;
    private const float FootMargin = 16f;
    private const float MinFootWidth = 150f;
    private const int MostNoteLines = 2;

    // The world setup screen runs on a 1280x720 reference resolution, so this port keeps its layout.
    private static readonly Vector2 ReferenceResolution = new(1280f, 720f);
    private static readonly Color BackdropColor = new(0.043f, 0.067f, 0.110f, 1f);

    private Func<WorldCustomizationSelector, bool> _isUnapplied;
    private GameObject _canvas;
    private MenuHost _host;
    private GameObject _headerTemplate;
    private KitNote _note;
    private KitTooltip _tooltip;

    // Lit wherever a setting sits on a value the world was not generated with.
    private Color _markerColor;

    // The page's own tab shades, so the section tabs match the game's.
    private Color _tabRest;
    private Color _tabHover;
    private Color _tabSelected;
    // Every section tab, each with its own scroll area; only the shown one is active.
    private readonly List<SectionPage> _pages = new();
    // The page being shown.
    private SectionPage _shown;
    private readonly List<object> _listeners = new();
    private readonly SettingRows _rows = new();
    // The frame of the controls, to tell whether there is room beside them for the description box.
    private RectTransform _frame;
    // The row the tooltip is describing, so the box is refilled only when it changes.
    private SettingRow _described;
    private RectTransform _canvasRect;
    private RectTransform _tooltipBox;
    private TMP_Text _tooltipText;
    private float _tooltipTextSize;
    private TextOverflowModes _tooltipOverflow;
    private bool _tooltipTextFitted;
    // The frame's right edge and whether the box fits beside it, judged when a row is first described.
    private float _frameRight;
    private bool _boxBesideFrame;
    private InputAction _pageAction;
    private InputAction _applyAction;
    private InputAction _resetAction;
    private Button _backButton;
    private Button _applyButton;
    private Button _resetButton;
    private List<GlyphDisplayComponent> _glyphs = new();
    // Whether the controller glyphs are shown.
    private bool _glyphsShown;
    private nint _selectedObject;
    private SettingRow _selectedRow;

    internal bool IsAlive => _canvas != null;

    // Build the screen over the sections, restyling the world setup screen's own parts. 'isUnapplied'
    // answers whether a selector sits on something other than what the world was generated with;
    // 'onApply' and 'onReset' are what the apply and reset buttons do, 'onBack' what the back button does.
    internal static SettingsScreen Build(
        List<ShownSection> sections, Func<WorldCustomizationSelector, bool> isUnapplied,
        Action onApply, Action onReset, Action onBack)
    {
        var screen = new SettingsScreen { _isUnapplied = isUnapplied };
        // If the root cannot be built, the half-made canvas is torn down before the error goes on,
        // so no orphan canvas is left above the title screen.
        try { screen.BuildRoot(onBack); }
        catch
        {
            screen.Close();
            throw;
        }
        // The parts are built only once the menu host reports the screen open; until then this
        // closure is held, and IsBuilt stays false while it is set.
        screen._buildParts = () => screen.BuildParts(sections, onApply, onReset, onBack);
        screen._openBy = Time.unscaledTime + OpenLimitSeconds;
        screen.FinishWhenOpen();
        return screen;
    }

    internal bool IsBuilt => _buildParts == null;

    // The time by which the manager must have opened the screen.
    private float _openBy;

    /// <summary>
    /// Called again each frame until the host is active: before the deadline it just returns, after
    /// it the screen is closed and an error thrown. Once run it never runs the parts twice, since
    /// the closure is cleared first.
    /// </summary>
    internal void FinishWhenOpen()
    {
        if (!_host.IsActive)
        {
            if (Time.unscaledTime <= _openBy) return;
            Close();
            throw new InvalidOperationException(
                $"The menu manager did not open the screen in {OpenLimitSeconds} s.");
        }
        var parts = _buildParts;
        // Cleared before the call, so a throwing build is not retried on the next call; the screen
        // is closed instead.
        _buildParts = null;
        try { parts(); } catch { Close(); throw; }
    }

    private Action _buildParts;

    // Shut the screen: while the manager has it open, the manager closes it; otherwise the canvas is
    // destroyed directly.
    internal void Close()
    {
        // While the host has the screen open, closing goes through the host so its own state is
        // unwound; destroying the canvas under it would skip that.
        if (_host != null && _host.IsActive)
            _host.Close();
        else if (_canvas != null)
            Object.DestroyImmediate(_canvas);
    }

    // The labels re-read, the marker after them, on every page's rows.
    internal void RefreshRows()
    {
        foreach (var page in _pages)
        foreach (var row in page.Rows)
        {
            SettingRows.Refresh(row);
            ShowChange(row);
        }
    }

    // Each row's own marker on or off, also for the rows no settings screen has been opened for.
    internal void ShowChanges()
    {
        foreach (var page in _pages)
        foreach (var row in page.Rows)
            ShowChange(row);
    }

    private void ShowChange(SettingRow row)
    {
        // Rows without a stepper have no value label to colour, so they carry no marker.
        if (row.Steps == null) return;
        // The marker works by changing the colour of the row's value label and remembering
        // the colour to change back to when the row is no longer marked.
        row.Steps.ValueText.color = _isUnapplied(row.Setting)
            ? _markerColor
            : row.ValueRestColor;
    }

    // Refresh each row as its own stepper changes value.
    private void WatchValue(SettingRow row)
    {
        if (row.Steps == null) return;
        // The delegate is kept in _listeners so the wrapped listener stays referenced for as long
        // as the screen lives.
        UnityAction<int> onChanged = new Action<int>(_ => ShowChange(row));
        _listeners.Add(onChanged);
        row.Steps.OnValueChanged.AddListener(onChanged);
        // Run once now so a row that already differs from the generated world is marked before any
        // change.
        ShowChange(row);
    }

    // The note over the reset button: what the apply did, and when anything needs a world
    // reload — the game's own rule.
    internal void ShowApplyNote(List<string> reloadNames)
    {
        List<(string, Color)> lines = [(KitStrings.Applied, _note.RestColor)];
        if (reloadNames.Count > 0)
            lines.Add((
                KitStrings.WorldReloadNote(reloadNames.ConvertAll(KitRichText.Plain)), _markerColor));
        _note.Show(lines);
    }

    // The input in use can change at any time: the glyphs and the box follow it.
    internal void Tick()
    {
        bool controller = MenuHost.ControllerInUse;
        // The tooltip is hidden on a switch of input because the box is placed differently for
        // pointer and controller.
        if (controller != _glyphsShown)
        {
            ShowGlyphs(controller);
            HideTooltip();
        }
        if (_host.IsActive)
        {
            StepSectionOnPageAction();
            // The panel actions press the buttons only under a controller, so under the mouse
            // those actions do nothing here.
            if (controller) PressButtonOnPanelAction();
        }
        // _tooltip stays null when the tooltip box failed to build; rows then show no description.
        if (_tooltip != null) DescribeRow(controller);
    }

    // Under a controller the panel actions press the apply and the reset button.
    private void PressButtonOnPanelAction()
    {
        if (_applyAction.WasPressedThisFrame()) _applyButton.onClick.Invoke();
        else if (_resetAction.WasPressedThisFrame()) _resetButton.onClick.Invoke();
    }

    // The glyphs beside the buttons and the outer tabs, shown only under a controller.
    private void ShowGlyphs(bool shown)
    {
        _glyphsShown = shown;
        if (shown) PlaceGlyphs();
        foreach (var glyph in _glyphs)
        {
            glyph.gameObject.SetActive(shown);
            if (shown) glyph.Refresh();
        }
    }

    // The page action steps through the sections.
    private void StepSectionOnPageAction()
    {
        if (!_pageAction.WasPerformedThisFrame()) return;
        // Math.Sign turns the action's axis value into -1, 0 or 1 for the step direction.
        int index = SectionStep.Next(_pages.Count, _pages.IndexOf(_shown),
            Math.Sign(_pageAction.ReadValue<float>()));
        // Re-selecting the shown page is skipped, so its first row is not reselected on a step
        // that lands where it started.
        if (_pages[index] != _shown) Select(index);
    }

    // The description of the control under the pointer, the box following it — or, under a
    // controller, the selected one's, the box on the right of the controls and top-aligned with
    // them; with no room there, beside the buttons below the controls, or not at all.
    private void DescribeRow(bool controller)
    {
        Vector2 pointer = Input.mousePosition;
        SettingRow row = controller ? SelectedRow() : RowUnder(pointer);
        if (row == null)
        {
            HideTooltip();
            return;
        }
        // The box is refilled and placed only when the described row changes; restoring the text
        // first undoes any shrinking done for the previous row.
        if (!ReferenceEquals(row, _described))
        {
            _described = row;
            RestoreTooltipText();
            _tooltip.Show(row.Description);
            if (controller) PlaceForController();
        }
        // Under the mouse the box follows the pointer every frame; under a controller it is
        // re-placed beside the frame each frame, so it tracks the row as the page scrolls.
        if (!controller) _tooltip.Follow(pointer);
        else if (_boxBesideFrame) PlaceBesideFrame(row);
    }

    // The row holding 'part' — its widget or its label — or none of ours.
    private SettingRow RowOf(Transform part)
    {
        var rows = _shown.Rows;
        for (int i = 0; i < rows.Count; i++)
            if (part.IsChildOf(rows[i].Rect)) return rows[i];
        return null;
    }

    // The row of the EventSystem's selected object, looked up again only when the selection moves.
    private SettingRow SelectedRow()
    {
        var events = EventSystem.current;
        var selected = events != null ? events.currentSelectedGameObject : null;
        if (selected == null) return null;
        if (selected.Pointer != _selectedObject)
        {
            _selectedObject = selected.Pointer;
            _selectedRow = RowOf(selected.transform);
        }
        return _selectedRow;
    }

    // Under a controller the box goes beside the controls when it fits on their right. Otherwise it
    // goes beside the buttons under the controls, narrowed to the room there and its text shrunk to fit
    // the height — or, with too little room, it is hidden.
    private void PlaceForController()
    {
        Vector2 size = _tooltipBox.sizeDelta;
        // Judged once per described row; PlaceBesideFrame reuses this edge until the described row
        // changes.
        _frameRight = RectIn(_canvasRect, _frame).xMax;
        // Example: a frame ending at x = 400 with a 300-wide box and an 8 gap needs the canvas to
        // reach 708 on the right.
        _boxBesideFrame = _frameRight + TooltipGap + size.x <= _canvasRect.rect.xMax;
        if (_boxBesideFrame) return;

        // The buttons' extent includes every graphic under them, so the box clears their visible
        // parts and not just their rects.
        Rect buttons = Around(VisibleRect(_applyButton.transform), VisibleRect(_backButton.transform));
        float left = buttons.xMax + TooltipGap;
        // The width is capped at the box's own width, and on the right leaves FootMargin before
        // the frame's edge.
        float width = Mathf.Min(size.x, _frameRight - FootMargin - left);
        float room = RectIn(_canvasRect, _shown.Viewport).yMin - TooltipGap - buttons.yMin;
        // The padding is the box's width less its text's width, the same allowance taken on the
        // height.
        float padding = size.x - _tooltipText.rectTransform.rect.width;
        // Too narrow, or too little height left for any text once padding is taken, and the box is
        // hidden rather than squeezed.
        if (width < MinFootWidth || room <= padding)
        {
            _tooltip.Hide();
            return;
        }
        if (width < size.x)
            size = new Vector2(width,
                _tooltipText.GetPreferredValues(_tooltipText.text, width - padding, 0f).y + padding);
        if (size.y > room)
        {
            size.y = room;
            // Still too tall: the text auto-sizes down to 60% of its own size and is cut with an
            // ellipsis; the flag makes RestoreTooltipText undo this.
            _tooltipText.enableAutoSizing = true;
            _tooltipText.fontSizeMax = _tooltipTextSize;
            _tooltipText.fontSizeMin = _tooltipTextSize * 0.6f;
            _tooltipText.overflowMode = TextOverflowModes.Ellipsis;
            _tooltipTextFitted = true;
        }
        _tooltipBox.sizeDelta = size;
        // MoveBox takes the top edge, so the box's bottom sits level with the buttons' bottom.
        MoveBox(left, buttons.yMin + size.y);
    }

    // Back to the prefab's own text size and overflow, when they were changed.
    private void RestoreTooltipText()
    {
        if (!_tooltipTextFitted) return;
        _tooltipTextFitted = false;
        _tooltipText.enableAutoSizing = false;
        _tooltipText.fontSize = _tooltipTextSize;
        _tooltipText.overflowMode = _tooltipOverflow;
    }

    // The visible extent of a control: its own rect and every graphic under it.
    private Rect VisibleRect(Transform control)
    {
        Rect bounds = RectIn(_canvasRect, control.Cast<RectTransform>());
        foreach (var graphic in control.GetComponentsInChildren<Graphic>())
            bounds = Around(bounds, RectIn(_canvasRect, graphic.rectTransform));
        return bounds;
    }

    private static Rect Around(Rect a, Rect b) =>
        Rect.MinMaxRect(Mathf.Min(a.xMin, b.xMin), Mathf.Min(a.yMin, b.yMin),
            Mathf.Max(a.xMax, b.xMax), Mathf.Max(a.yMax, b.yMax));

    // Beside the frame, its top on the row's — kept on the screen.
    private void PlaceBesideFrame(SettingRow row)
    {
        Rect screen = _canvasRect.rect;
        float top = RectIn(_canvasRect, row.Rect).yMax;
        // The top is clamped so the box's whole height stays on the canvas.
        MoveBox(_frameRight + TooltipGap, Mathf.Clamp(top, screen.yMin + _tooltipBox.sizeDelta.y, screen.yMax));
    }

    // The box's top-left corner to a point in the canvas.
    private void MoveBox(float left, float top)
    {
        Rect screen = _canvasRect.rect;
        // The offsets are from the canvas's top-left, which assumes the box is anchored and
        // pivoted there.
        _tooltipBox.anchoredPosition = new Vector2(left - screen.xMin, top - screen.yMax);
    }

    // The row under the pointer, if any, within the shown page's viewport.
    private SettingRow RowUnder(Vector2 pointer)
    {
        // The viewport is checked first, so rows scrolled out of view are never described.
        if (!RectTransformUtility.RectangleContainsScreenPoint(_shown.Viewport, pointer, null))
            return null;
        var rows = _shown.Rows;
        for (int i = 0; i < rows.Count; i++)
            if (RectTransformUtility.RectangleContainsScreenPoint(rows[i].Rect, pointer, null))
                return rows[i];
        return null;
    }

    internal void HideTooltip()
    {
        _described = null;
        if (_tooltip != null && _tooltip.IsShown) _tooltip.Hide();
    }

    // The screen's own canvas, above the title screen, and the menu host that opens it.
    private void BuildRoot(Action onBack)
    {
        _canvas = new GameObject("SettingsPlus_Screen");
        // Inactive while the components are added, so the canvas is activated once and fully set
        // up.
        _canvas.SetActive(false);
        var canvas = _canvas.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = SortingOrder;
        var scaler = _canvas.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = ReferenceResolution;
        scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
        _canvas.AddComponent<GraphicRaycaster>();
        _host = MenuHost.AddTo(_canvas, onBack);
        _canvas.SetActive(true);
        _canvasRect = _canvas.GetComponent<RectTransform>();
        _host.Open();
    }

    // The world setup screen's page cloned onto the canvas: its tab strip holds a tab per section, its
    // page area a scroll area per section, and its button column the back, apply and reset buttons.
    private void BuildParts(List<ShownSection> sections, Action onApply, Action onReset, Action onBack)
    {
        var backdrop = UiParts.NewRect("Backdrop", _canvas.transform);
        UiParts.Stretch(backdrop);
        backdrop.gameObject.AddComponent<Image>().color = BackdropColor;

        var templates = UiParts.NewRect("Templates", _canvas.transform);
        // Clones parked under an inactive parent stay hidden and stay out of the layout and
        // navigation.
        templates.gameObject.SetActive(false); // parked templates — cloned, never shown

        var worldPage = WorldSetupParts.Page();
        var page = UiParts.CloneInto(worldPage.transform, templates);
        var pageScript = Need(page.GetComponent<WorldCustomizationTabPage>(), nameof(WorldCustomizationTabPage));
        var sectionScript =
            Need(page.GetComponentInChildren<WorldCustomizationSectionTabPage>(true),
                nameof(WorldCustomizationSectionTabPage));
        var tabGroup = Need(page.GetComponent<TabGroup>(), nameof(TabGroup));
        _tabRest = tabGroup.normalColor;
        _tabHover = tabGroup.highlightColor;
        _tabSelected = tabGroup.selectColor;

        // The section tab prefab in its strip, the page area the scroll areas go into, the fallback
        // layout they are cloned from, and the category header prefab, parked as the kit's header.
        var tabPrefab = Need(pageScript.sectionTabButtonPrefab, nameof(pageScript.sectionTabButtonPrefab)).transform;
        var strip = Need(tabPrefab.parent.TryCast<RectTransform>(), "section strip");
        var layoutTemplate = sectionScript.transform;
        var content = Need(sectionScript.fallbackLayout, nameof(sectionScript.fallbackLayout));
        var categoryPrefab =
            Need(sectionScript.categHeaderPrefab, nameof(sectionScript.categHeaderPrefab)).gameObject;
        // The header template is made before the category prefab is destroyed; the marker colour
        // is the header title's own colour.
        _headerTemplate = KitHeader.Template(categoryPrefab.transform, templates);
        _markerColor = KitHeader.Title(_headerTemplate).color;
        // Destroyed so the cloned page holds only the header copy parked with the templates.
        Object.DestroyImmediate(categoryPrefab);

        Object.DestroyImmediate(
            UiParts.Child(page.transform, "NewGamePage_Custom").gameObject);

        // Every stock button but the back one goes; the apply and reset buttons are built after it.
        // The reset button reads the game's own reset label.
        var controls = UiParts.Child(page.transform, "ButtonGroup");
        // The reset key is read before the stock buttons are destroyed, since the stock reset
        // button is among them.
        string resetKey = LabelKey(UiParts.Child(controls, ResetButtonName));
        // Walked backwards so destroying a child does not shift the ones still to be visited.
        for (int i = controls.childCount - 1; i >= 0; i--)
            if (controls.GetChild(i).name != BackButtonName)
                Object.DestroyImmediate(controls.GetChild(i).gameObject);
        var group = controls.GetComponent<VerticalLayoutGroup>();
        if (group != null) group.childAlignment = TextAnchor.LowerCenter;
        var back = UiParts.Child(controls, BackButtonName);
        back.gameObject.AddComponent<UIMouseSoundEvent>();
        _backButton = Need(back.GetComponent<Button>(), "ButtonBack Button");
        UiParts.Hook(_backButton, Pressed(onBack), _listeners);
        _applyButton = AddButton(back, "ButtonApply", KitStrings.ApplyLabelKey, 0, onApply);
        // Indices 0 and 1 put apply and then reset above the back button in the column.
        _resetButton = AddButton(back, ResetButtonName, resetKey, 1, onReset);
        var applyRect = Need(_applyButton.GetComponent<RectTransform>(), "ButtonApply RectTransform");

        Object.DestroyImmediate(
            UiParts.Child(strip, "GameSettingsButton").gameObject);

        // The game's own controllers of the page go; the prefabs stay.
        UiParts.StripAll(page, new[]
        {
            "WorldCustomizationTabPage",
            "TabGroupControls",
            "TransformEventsHelper",
            "WorldCustomizationSectionTabPage",
            "TooltipDetailsTabPage"
        });

        // The fallback layout is only a source to clone; left active it would show under the
        // section pages.
        content.SetActive(false);
        for (int i = 0; i < sections.Count; i++)
            _pages.Add(
                BuildSectionPage(sections[i], i, tabPrefab, strip, content.transform, layoutTemplate));

        // The finished page joins the screen's canvas, centred with its tab strip.
        var root = page.GetComponent<RectTransform>();
        root.SetParent(_canvas.transform, false);
        page.SetActive(true);
        layoutTemplate.gameObject.SetActive(true);
        // Centred after the page is reparented and active, so its rect and the strip's position
        // are those on this canvas.
        Centre(root, strip);
        _frame = root;

        // Built before any page is filled, since FitToFrame reaches down to the note's top.
        _note = BuildNote(applyRect);

        // On failure _glyphs stays the empty list, and PlaceGlyphs then does nothing.
        try { _glyphs = ButtonGlyphs.Add(_canvas.transform); }
        catch (Exception e)
        {
            Plugin.Log.LogError(
                $"[SettingsPlus] The button glyphs could not be built; the screen shows none. {e}");
        }

        // The kit's tooltip box — the game's own tooltip-details panel cloned onto the canvas, whose
        // text size and overflow are kept to restore after a fit.
        try
        {
            var description = KitTooltip.Build(
                WorldSetupParts.TooltipDetailsPage().transform, _canvas.transform);
            // Taken as the canvas's last child, which assumes KitTooltip.Build adds the box last.
            _tooltipBox = _canvasRect.GetChild(_canvasRect.childCount - 1).Cast<RectTransform>();
            _tooltipText = Need(
                UiParts.Child(_tooltipBox, "Text (TMP)").GetComponent<TMP_Text>(),
                "tooltip text");
            _tooltipTextSize = _tooltipText.fontSize;
            _tooltipOverflow = _tooltipText.overflowMode;
            // Set only after every part was found, so a failure leaves _tooltip null and rows
            // simply undescribed.
            _tooltip = description;
        }
        catch (Exception e)
        {
            Plugin.Log.LogError(
                $"[SettingsPlus] The tooltip box could not be built; rows show no description. {e}");
        }

        var actions = InputManager.controls.MenuControls;
        _pageAction = actions.PageNavigation;
        _applyAction = actions.PanelAction1;
        _resetAction = actions.PanelAction2;
        // The first section is shown only after the input actions are set, since Tick reads them.
        Select(0);
    }

    // The glyphs beside the apply and reset buttons and outside the first and last tab.
    private void PlaceGlyphs()
    {
        // Expects four glyphs in order: apply, reset, first tab's side, last tab's side.
        if (_glyphs.Count == 0) return;
        PlaceBeside(_glyphs[ButtonGlyphs.Apply], VisibleRect(_applyButton.transform), -1f);
        PlaceBeside(_glyphs[ButtonGlyphs.Reset], VisibleRect(_resetButton.transform), -1f);
        PlaceBeside(_glyphs[ButtonGlyphs.SectionBefore], RectIn(_canvasRect, _pages[0].Tab.transform.Cast<RectTransform>()), -1f);
        PlaceBeside(_glyphs[ButtonGlyphs.SectionAfter],
            RectIn(_canvasRect, _pages[_pages.Count - 1].Tab.transform.Cast<RectTransform>()), 1f);
    }

    // A glyph on the given side of a rect — left for a negative side — kept on the screen.
    private void PlaceBeside(GlyphDisplayComponent glyph, Rect at, float side)
    {
        var rect = glyph.transform.Cast<RectTransform>();
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        // A side of -1 puts the pivot at x = 1, so the glyph's right edge sits on the point; +1
        // puts its left edge there.
        rect.pivot = new Vector2(0.5f - side * 0.5f, 0.5f);
        Rect screen = _canvasRect.rect;
        float width = rect.rect.width;
        float x = (side < 0f ? at.xMin : at.xMax) + side * GlyphGap;
        // Clamped so the whole glyph stays GlyphEdgeMargin inside the canvas on the side it
        // extends toward.
        x = Mathf.Clamp(x, screen.xMin + GlyphEdgeMargin + (side < 0f ? width : 0f),
            screen.xMax - GlyphEdgeMargin - (side > 0f ? width : 0f));
        rect.anchoredPosition = new Vector2(x, at.center.y);
    }

    // One section's tab in the strip and its own scroll area; its rows are filled in when it is first
    // shown.
    private SectionPage BuildSectionPage(ShownSection section, int index, Transform tabSource, Transform strip,
        Transform scrollSource, Transform pageArea)
    {
        var tab = UiParts.CloneInto(tabSource, strip);
        tab.name = "Tab_" + section.TitleKey;
        var image = Need(
            Need(tab.GetComponent<TabButton>(), "TabButton").image ?? tab.GetComponent<Graphic>(),
            "section tab image");
        var pair = tab.GetComponent<IconTextPairComponent>();
        TMP_Text label = pair != null ? pair.text : null;
        label ??= tab.GetComponentInChildren<TMP_Text>(true);
        var title = Need(label, "section tab label");
        // The game's tab scripts are stripped after the image and label are read from them; from
        // here the kit's hover button and Select drive the tab.
        UiParts.Strip(tab, new[] { "TabButton", "IconTextPairComponent" });
        UiParts.StripAll(tab, new[] { "LocalizedText" });
        title.text = SettingsPanel.Localize(section.TitleKey);
        image.color = Color.white;
        image.raycastTarget = true;
        var button = UiParts.HoverButton(tab, image, _tabRest);
        var navigation = button.navigation;
        // Tabs are kept out of controller navigation; the page action steps sections instead.
        navigation.mode = Navigation.Mode.None;
        button.navigation = navigation;
        UiParts.Hook(button, () => Select(index), _listeners);
        tab.SetActive(true);

        var scroll = section.Layout != null
            ? SideBySideLayout.Clone(section.Layout, pageArea)
            : UiParts.CloneInto(scrollSource, pageArea);
        var scrollRect = Need(scroll.GetComponentInChildren<ScrollRect>(true), "ScrollRect");
        scrollRect.scrollSensitivity = WheelStep;
        var viewport = scrollRect.viewport != null ? scrollRect.viewport : scroll.GetComponent<RectTransform>();
        // A clear image gives a viewport without a graphic something to catch raycasts, for
        // scrolling and hover.
        if (viewport.GetComponent<Graphic>() == null)
            viewport.gameObject.AddComponent<Image>().color = Color.clear;
        return new SectionPage
        {
            Section = section,
            Tab = button,
            Scroll = scroll,
            Viewport = viewport,
            Content = Need(scrollRect.content, "ScrollRect.content"),
            Bar = scrollRect.verticalScrollbar != null
                ? scrollRect.verticalScrollbar.GetComponent<RectTransform>()
                : null
        };
    }

    // Shows one page, filling its rows the first time, and selects its first row.
    private void Select(int index)
    {
        HideTooltip();
        // The remembered selection is cleared, since the previous page's objects are being hidden.
        _selectedObject = IntPtr.Zero;
        for (int i = 0; i < _pages.Count; i++)
        {
            bool shown = i == index;
            _pages[i].Scroll.SetActive(shown);
            // The shown tab keeps the selected shade even on hover; the others rest and light on
            // hover.
            Tint(_pages[i].Tab, shown ? _tabSelected : _tabRest, shown ? _tabSelected : _tabHover);
        }
        _shown = _pages[index];
        if (!_shown.Filled) Fill(_shown);
        if (_shown.Chain.Count > 0) _host.SelectFirst(_shown.Chain[0]);
    }

    private static void Tint(Button tab, Color rest, Color hover)
    {
        var colors = tab.colors;
        colors.normalColor = rest;
        colors.highlightedColor = hover;
        colors.pressedColor = hover;
        colors.selectedColor = rest;
        colors.disabledColor = rest;
        tab.colors = colors;
    }

    // The page's rows, a column per category; a setting whose row fails is skipped alone.
    private void Fill(SectionPage page)
    {
        // Marked filled first, so a failure partway does not make the page fill again and
        // duplicate rows.
        page.Filled = true;
        foreach (ShownCategory category in page.Section.Categories)
        {
            string title = SettingsPanel.Localize(category.TitleKey);
            var column = ColumnFor(page, category, title);
            if (column == null)
            {
                Plugin.Log.LogWarning(
                    $"[SettingsPlus] category '{category.TitleKey}': the section's layout has no place for it; category skipped.");
                continue;
            }
            foreach (WorldCustomizationSelector setting in category.Settings)
            {
                try
                {
                    var row = _rows.Add(setting, SideBySideLayout.Slot(column, setting));
                    // A null row means the setting gets no row here, and is skipped without a
                    // warning.
                    if (row == null) continue;
                    RowMarker.Mark(row, category.TitleKey, _markerColor);
                    WatchValue(row);
                    page.Rows.Add(row);
                }
                catch (Exception e)
                {
                    Plugin.Log.LogWarning($"[SettingsPlus] setting '{setting.nameKey}': row skipped: {e}");
                }
            }
        }
        // Fitted before chaining and refreshing selectables, so the layout the host sees is final.
        FitToFrame(page);
        ChainRows(page);
        _host.RefreshSelectables();
    }

    // The rows chained up and down, the last one leading to the apply button.
    private void ChainRows(SectionPage page)
    {
        var chain = page.Chain;
        foreach (var row in page.Rows)
            if (row.Selectable != null) chain.Add(row.Selectable);
        for (int i = 0; i < chain.Count; i++)
        {
            var navigation = chain[i].navigation;
            navigation.mode = Navigation.Mode.Explicit;
            navigation.selectOnUp = i > 0 ? chain[i - 1] : null;
            // The last row leads down to the apply button, so a controller can leave the list for
            // the buttons.
            navigation.selectOnDown = i + 1 < chain.Count ? chain[i + 1] : _applyButton;
            navigation.selectOnLeft = null;
            navigation.selectOnRight = null;
            chain[i].navigation = navigation;
        }
    }

    // The column a category's rows go into: the section layout's own, or the page's content under a
    // header of the kit's.
    private RectTransform ColumnFor(SectionPage page, ShownCategory category, string title)
    {
        var layout = page.Scroll.GetComponent<WorldCustomizationLayout>();
        if (layout != null) return SideBySideLayout.Column(layout, category.TitleKey, title);
        KitHeader.Add(_headerTemplate, page.Content, title);
        return page.Content;
    }

    // The page's controls centred in the frame, reaching down to just above the note.
    private void FitToFrame(SectionPage page)
    {
        // An empty page has no first row to measure, so it is left where it is.
        if (page.Content.childCount == 0) return;
        // Layout is forced first, or the rects read below could still be from before the rows were
        // added.
        Canvas.ForceUpdateCanvases();
        Rect frame = _frame.rect;
        Rect viewport = RectIn(_frame, page.Viewport);
        Rect firstRow = RectIn(_frame, page.Content.GetChild(0).GetComponent<RectTransform>());
        float right = page.Bar != null ? RectIn(_frame, page.Bar).xMax : firstRow.xMax;
        // The shift balances the gaps: example, a frame from 0 to 1000 with rows from 100 to a bar
        // edge at 800 gives (200 - 100) / 2 = 50 to the right.
        float shift = (frame.xMax - right - (firstRow.xMin - frame.xMin)) / 2f;
        Rect note = RectIn(_frame, _note.Label.rectTransform);
        // How far the viewport's bottom must move down to stop ButtonGap above the note.
        float down = viewport.yMin - (note.yMax + ButtonGap);
        Move(page.Viewport, shift, down);
        if (page.Bar != null) Move(page.Bar, shift, down);
    }

    private static void Move(RectTransform part, float right, float bottomDown)
    {
        // Only the bottom edge moves down, so the viewport grows taller while its top stays put.
        part.offsetMin = new Vector2(part.offsetMin.x + right, part.offsetMin.y - bottomDown);
        part.offsetMax = new Vector2(part.offsetMax.x + right, part.offsetMax.y);
    }

    // A part's rect in the local space of another.
    private static Rect RectIn(RectTransform space, RectTransform part)
    {
        Rect rect = part.rect;
        Vector2 min = space.InverseTransformPoint(part.TransformPoint(rect.min));
        Vector2 max = space.InverseTransformPoint(part.TransformPoint(rect.max));
        return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    // The frame pinned to the canvas centre, centred over itself and the section strip together.
    private static void Centre(RectTransform frame, RectTransform strip)
    {
        frame.anchorMin = frame.anchorMax = new Vector2(0.5f, 0.5f);
        Rect rect = frame.rect;
        float stripY = strip.localPosition.y;
        // The strip's position is taken as within the frame's own space, so both extents can be
        // combined directly.
        float top = Mathf.Max(rect.yMax, stripY + strip.rect.yMax);
        float bottom = Mathf.Min(rect.yMin, stripY + strip.rect.yMin);
        frame.anchoredPosition = new Vector2(-rect.center.x, -(top + bottom) / 2f);
    }

    // The note line above the top button, across the frame, in the header's font.
    private KitNote BuildNote(RectTransform topButton)
    {
        Canvas.ForceUpdateCanvases();
        Rect frame = RectIn(_canvasRect, _frame);
        // The note's bottom sits one line height above NoteGap over the top button's top.
        float bottom = RectIn(_canvasRect, topButton).yMax + NoteGap + NoteLineHeight;
        var text = UiParts.CloneInto(KitHeader.Title(_headerTemplate).transform, _canvas.transform)
            .GetComponent<TMP_Text>();
        text.name = "Note";
        text.text = string.Empty;
        text.enableAutoSizing = false;
        text.fontSize = NoteTextSize;
        text.color = KitFieldFrame.RestColor;
        text.alignment = TextAlignmentOptions.Center;
        text.raycastTarget = false;
        var rect = text.rectTransform;
        rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
        // A bottom-centre pivot makes the note's bottom edge sit at 'bottom'.
        rect.pivot = new Vector2(0.5f, 0f);
        rect.sizeDelta = new Vector2(frame.width - 2f * NoteSideMargin, NoteLineHeight);
        rect.anchoredPosition = new Vector2(frame.center.x, bottom);
        return KitNote.From(text);
    }

    // The localization key of a stock button's label.
    private static string LabelKey(Transform button)
    {
        string key = Need(UiParts.Label(button).GetComponent<LocalizedText>(), button.name + " LocalizedText").key;
        if (string.IsNullOrEmpty(key))
            throw new InvalidOperationException(
                "The world setup screen's '" + button.name + "' label has no localization key.");
        return key;
    }

    // A button cloned from the back button, placed at 'index' in its column, with its own label.
    private Button AddButton(Transform back, string name, string labelKey, int index, Action onClick)
    {
        var button = KitButton.Build(back, back.parent, Pressed(onClick), _listeners);
        button.name = name;
        // Placed by sibling index, so the column's layout group orders it.
        button.transform.SetSiblingIndex(index);
        Need(UiParts.Label(button.transform).GetComponent<LocalizedText>(), name + " LocalizedText").key = labelKey;
        return button;
    }

    // Under the mouse a click leaves nothing selected, so no button stays lit.
    private static Action Pressed(Action action) => () =>
    {
        var events = EventSystem.current;
        // Under a controller the selection is kept, so navigation still has a place to go on from.
        if (events != null && !MenuHost.ControllerInUse) events.SetSelectedGameObject(null);
        action();
    };

    private static T Need<T>(T part, string name) where T : Object
    {
        if (part == null)
            throw new InvalidOperationException("The world setup screen's '" + name + "' was not found.");
        return part;
    }

    private sealed class SectionPage
    {
        public ShownSection Section;
        public Button Tab;
        public GameObject Scroll;
        public RectTransform Viewport;
        public RectTransform Content;
        public RectTransform Bar;
        public bool Filled;
        public readonly List<SettingRow> Rows = new();
        public readonly List<Selectable> Chain = new();
    }
}
